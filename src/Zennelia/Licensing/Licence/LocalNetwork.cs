/*
 * Asks a local network licence service, through the client from Connection.GetLocalNetworkClient,
 * whether a program may run on this machine, and maps the service answer to LicenceVerifierData.
 * GetResultDetails adds a grace period kept in the shared LicenceReaderWriter: the first
 * unreachable check records an error date and still reports Available, later checks count down
 * from four days, and an Available answer clears the date. LicenceRelease returns the seat once
 * the last instance of a program ends and empties the shared list of additional keys to release.
 */
using System;
using System.Collections.Generic;
using Zennelia.Licensing.Common;
using Zennelia.Licensing.Common.LocalNetworkServiceReference;
using Zennelia.Licensing.Helper;
using Zennelia.Licensing.Licence.Data;
using Zennelia.Licensing.Properties;
using Zennelia.Security;
using ILicenceData = Zennelia.Licensing.Licence.Data.ILicenceData;
using Tools = Zennelia.Licensing.Helper.Tools;

namespace Zennelia.Licensing.Licence
{
    class LocalNetwork : ILicence
    {
        private readonly LicenceReaderWriter _licenceReader;

        public LocalNetwork(LicenceReaderWriter licenceReader)
        {
            _licenceReader = licenceReader;
        }

        /// <summary>
        /// Identifies this machine to the service in both the check and the release calls.
        /// </summary>
        private static string GetHashIdentifier()
        {
            return UniqueIdentifier.GetValue();
        }

        public LicenceVerifierData IsValid(int prgKey)
        {
            try
            {
                // A null client is reported as ServerNotReachable with Detail.SeverNotFound.
                LocalLicenceBackendServiceClient client = Connection.GetLocalNetworkClient("");
                if (client != null)
                {
                    //We need licence information about the running instance which might be not the instance we are about to start
                    Result result = client.LicenceAvailable(
                        new LicenceData()
                        {
                            PrgKey = prgKey,
                            HashIdentifier = GetHashIdentifier(), 
                            MachineName = Environment.MachineName + "/" + Environment.UserName,
                            ProgramName = Tools.GetProgramNameByProgramKey(prgKey)
                        });
                    return ConvertResult(result);
                }
                else
                {
                    return new LicenceVerifierData(LicenceVerifierResult.ServerNotReachable, new LicenceDataWebMultiLicence(Detail.SeverNotFound, ""));
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a service fault, is logged and reported as
                // ServerNotReachable with the exception text as detail, so GetResultDetails treats
                // it like an outage.
                string msg = ex.ToString();
                Logging.Log(LogType.Error, msg);
                return new LicenceVerifierData(LicenceVerifierResult.ServerNotReachable, new LicenceDataWebMultiLicence(Detail.Error, msg));
            }
        }

        /// <summary>
        /// Each distinct key gets its own service call; repeated keys, and features equal to a
        /// program key, are skipped.
        /// </summary>
        public Dictionary<int, LicenceVerifierData> IsValid(IEnumerable<int> prgKeys, IEnumerable<int> features)
        {
            var resultList = new Dictionary<int, LicenceVerifierData>();
            foreach (int prgKey in prgKeys)
            {
                if (resultList.ContainsKey(prgKey) == false)
                {
                    resultList.Add(prgKey, IsValid(prgKey));
                }
            }
            foreach (int f in features)
            {
                if (resultList.ContainsKey(f) == false)
                {
                    resultList.Add(f, IsValid(f));
                }
            }

            return resultList;
        }

        public ResultDetails GetResultDetails(int prgKey, LicenceVerifierData resultData)
        {
            if (resultData.Result == LicenceVerifierResult.Available)
            {
                // A successful check ends any grace period.
                _licenceReader.ResetWebLicenceErrorDate();

                return new ResultDetails("", "", LicenceVerifierResult.Available, LicenceType.LocalNetwork, resultData.Details);
            }
            // AvailableTemporarily follows the same grace path as an unreachable server.
            if (resultData.Result == LicenceVerifierResult.ServerNotReachable || resultData.Result == LicenceVerifierResult.AvailableTemporarily)
            {
                // With no error date stored, the else branch records now and still reports
                // Available, so the first failure starts the grace period.
                if (_licenceReader.HasWebLicenceErrorDate(out DateTime errorDate))
                {
                    DateTime now = DateTime.Now;
                    // Elapsed time since the first failure, read from three fresh spans.
                    var span = now.Subtract(errorDate);

                    double days = span.TotalDays;
                    now = DateTime.Now;
                    span = now.Subtract(errorDate);

                    double hours = span.TotalHours;
                    now = DateTime.Now;
                    span = now.Subtract(errorDate);

                    double minutes = span.TotalMinutes;

                    if (_licenceReader.IsWebLicenceErrorDateValid())
                    {
                        // Inside the tolerance the licence counts as Available and no message is
                        // shown.
                        if (_licenceReader.IsWebLicenceInTolerance())
                        {
                            return new ResultDetails("", "", LicenceVerifierResult.Available, LicenceType.LocalNetwork, resultData.Details);
                        }
                        string dynMsg;
                        // Shows what is left of four days in the largest unit with a value of at
                        // least one: after 1.2 days it shows 4 − 1 = 3 days; after 3.5 days, 96 −
                        // 84 = 12 hours; after 3.99 days, 95.76 hours leaves under one hour, so
                        // 5760 − 5746 = 14 minutes.
                        if ((4 - days) >= 1)
                        {
                            dynMsg = string.Format(Resources.WebLicenceTemprorailyAvailable, 4 - Convert.ToInt32(days), Resources.Days);
                        }
                        else if ((96 - hours) >= 1)
                        {
                            dynMsg = string.Format(Resources.WebLicenceTemprorailyAvailable, 96 - Convert.ToInt32(hours), Resources.Hours);
                        }
                        else
                        {
                            dynMsg = string.Format(Resources.WebLicenceTemprorailyAvailable, 5760 - Convert.ToInt32(minutes), Resources.Minutes);
                        }

                        // The tooltip gets the elapsed days, rounded, not the remaining ones.
                        return new ResultDetails(dynMsg, string.Format(Resources.LocalNetworkTemprorailyAvailableTooltip, Convert.ToInt32(days)), LicenceVerifierResult.AvailableTemporarily, LicenceType.LocalNetwork, resultData.Details);
                    }
                         // Once the error date is no longer valid the result is NotAvailable, with
                         // the program name and 4 in the message.
                         string msg = string.Format(Resources.WebLicenceServerError, Tools.GetProgramNameByProgramKey(prgKey), 4);
                         return new ResultDetails(msg, string.Format(Resources.LocalNetworkTemprorailyAvailableTooltip, Convert.ToInt32(days)), LicenceVerifierResult.NotAvailable, LicenceType.LocalNetwork, resultData.Details);
                    }
                else
                {
                    _licenceReader.SetWebLicenceErrorDate(DateTime.Now);
                    return new ResultDetails("", "", LicenceVerifierResult.Available, LicenceType.LocalNetwork, resultData.Details);
                }
            }
            // NotAvailable, WorkplaceCountExceeded and any other result get the plain
            // not-available text.
            return new ResultDetails(string.Format(Resources.LicenceNotAvailableWeb, Tools.GetProgramNameByProgramKey(prgKey)), Resources.LicenceNotAvailableWebTooltip, LicenceVerifierResult.NotAvailable, LicenceType.LocalNetwork, resultData.Details);
        }

        public LicenceType GetLicenceType()
        {
            return LicenceType.LocalNetwork;
        }

        private LicenceVerifierData ConvertResult(Result result)
        {
            // NotAvailable, ServerNotReachable and WorkplaceCountExceeded map to their namesakes;
            // every other check result counts as Available.
            var switcher = LicenceVerifierResult.Available;
            if (result.CheckResult == LicenceCheckResult.NotAvailable)
            {
                switcher = LicenceVerifierResult.NotAvailable;
            }
            else if (result.CheckResult == LicenceCheckResult.ServerNotReachable)
            {
                switcher = LicenceVerifierResult.ServerNotReachable;
            }
            else if (result.CheckResult == LicenceCheckResult.WorkplaceCountExceeded)
            {
                switcher = LicenceVerifierResult.WorkplaceCountExceeded;
            }

            // The initializer overrides the constructor's NotAvailable with the mapped result and
            // copies the three licence counts from the service answer.
            return new LicenceVerifierData(LicenceVerifierResult.NotAvailable, new LicenceDataLocalNetworkLicence())
            {
                Result = switcher,
                Details = new ServiceReference.Result()
                {
                    AvailableLicencesForProgram = result.AvailableLicencesForProgram,
                    ReservedDongleAndSingleLicences = result.ReservedDongleAndSingleLicences,
                    ReservedWeblicences = result.ReservedWeblicences
                }
            };
        }

        public void LicenceRelease(int prgKey)
        {
            try
            {
                // While other instances of the program run, the seat stays taken and the
                // additional keys are kept for later.
                if (Tools.HasMultipleRunningInstances(prgKey))
                {
                    return;
                }

                var client = Connection.GetLocalNetworkClient("");
                if (client != null)
                {
                    // The plain release is used while an instance of key 10176 runs, and the FCC
                    // release otherwise; both send the shared additional keys as options.
                    if (Tools.HasRunningInstance(10176))
                    {
                        client.ReleaseLicence(new LicenceData()
                        {
                            PrgKey = prgKey,
                            HashIdentifier = GetHashIdentifier(),
                            LicenceOptions = LicenceVerifier.AdditionalKeysToRelease
                        });
                    }
                    else
                    {
                        client.ReleaseLicenceWithFCC(new LicenceData()
                        {
                            PrgKey = prgKey,
                            HashIdentifier = GetHashIdentifier(),
                            LicenceOptions = LicenceVerifier.AdditionalKeysToRelease
                        });
                    }
                }
            // Runs even when there is no client, but is skipped when a release call throws, which
            // leaves the keys for the next release.
            LicenceVerifier.AdditionalKeysToRelease.Clear();
            }
            catch (Exception ex)
            {
                Logging.Log(LogType.Error, ex.ToString());
            }
        }

        public bool IsDongleType()
        {
            return false;
        }
    }
}
