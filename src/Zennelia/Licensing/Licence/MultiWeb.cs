/*
 * Checks web multi-licences for this machine against a remote licence service, turns the verifier
 * result into user-facing ResultDetails, and releases licences when programs end. Each request
 * carries the customer number, this machine's unique identifier and a program key. Service
 * failures are logged and turned into ServerNotReachable results instead of being thrown.
 * GetResultDetails uses the error date kept by the LicenceReaderWriter as a grace window: the
 * first unreachable result records the date and still reports Available, later ones report
 * AvailableTemporarily with the remaining time, and NotAvailable once the stored date is no longer
 * accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennelia.Licensing.Licence.Data;
using Zennelia.Licensing.Common;
using System.ServiceModel;
using Zennelia.Licensing.Properties;
using Zennelia.Licensing.Helper;

namespace Zennelia.Licensing.Licence
{
    internal class MultiWeb : ILicence
    {
        /// <summary>
        /// Service client shared by the instance methods; the static release helpers create their
        /// own.
        /// </summary>
        private readonly LicenseServiceImpl _licenseService;
        /// <summary>
        /// Holds the persisted web licence error date that drives the grace window in
        /// GetResultDetails.
        /// </summary>
        private readonly LicenceReaderWriter _licenceReaderWriter;
        public MultiWeb(LicenceReaderWriter licenceReaderWriter)
        {
            _licenseService = new LicenseServiceImpl();
            _licenceReaderWriter = licenceReaderWriter;
        }
        /// <summary>
        /// Checks one key, with no additional keys. Any exception, including one from reading the
        /// customer number or identifier, is logged and ends in the fallback result below.
        /// </summary>
        public LicenceVerifierData IsValid(int prgKey)
        {

            string exception = "";
            try
            {
                int customerNumber = Zennelia.Licensing.Common.Tools.GetCustomerNumber();
                CustomerLicenceData licenceData = new CustomerLicenceData(customerNumber, GetHashIdentifier(), prgKey, null);
                return _licenseService.CheckLicenceAvailableWithFcc(licenceData);
            }
            catch (FaultException fe)
            {
                exception = fe.ToString();
                Logging.Log(LogType.Error, exception);
            }
            catch (Exception e)
            {
                exception = e.ToString();
                Logging.Log(LogType.Error, exception);
            }

            // Fallback for a failed call: ServerNotReachable with Detail.SeverNotFound and the
            // exception text, which GetResultDetails then handles as an outage.
            LicenceVerifierData resultData = new LicenceVerifierData(LicenceVerifierResult.ServerNotReachable,
                new LicenceDataWebMultiLicence(
                    Data.Detail.SeverNotFound,
                    exception));

            return resultData;
        }

        //Checking PrgKeys on Server
        public Dictionary<int, LicenceVerifierData> IsValid(IEnumerable<int> prgKeys, IEnumerable<int> features)
        {
            string exception;
            // Customer number and identifier are read outside the try, so a failure here reaches
            // the caller instead of becoming a ServerNotReachable result.
            int customerNumber = Zennelia.Licensing.Common.Tools.GetCustomerNumber();
            string hashIdentifier = GetHashIdentifier();
            List<CustomerLicenceData> licenceDatas = new List<CustomerLicenceData>();

            // Programs and features go into one request list, each as its own entry with the same
            // customer number and identifier.
            licenceDatas.AddRange(
                prgKeys.Select(
                    c => new CustomerLicenceData(customerNumber, hashIdentifier, c, null)));

            licenceDatas.AddRange(
                features.Select(
                    c => new CustomerLicenceData(customerNumber, hashIdentifier, c, null)));

            try
            {
                return _licenseService.CheckLicencesAvailableWithFcc(licenceDatas);
            }
            catch (FaultException e)
            {
                exception = e.ToString();
                Logging.Log(LogType.Error, exception);
            }
            catch (Exception e)
            {
                exception = e.ToString();
                Logging.Log(LogType.Error, exception);
            }

            // One fallback entry per requested key, keyed by PrgKey, each marked
            // ServerNotReachable with Detail.Error and the exception text, so callers still get an
            // entry for every key when the whole call failed.
            Dictionary<int, LicenceVerifierData> resultData = licenceDatas.ToDictionary(
                    c => c.PrgKey,
                    c => new LicenceVerifierData(LicenceVerifierResult.ServerNotReachable,
                        new LicenceDataWebMultiLicence(
                            Data.Detail.Error,
                            exception)));

            return resultData;
        }

        public ResultDetails GetResultDetails(int prgKey, LicenceVerifierData resultData)
        {
            // A successful check clears the stored error date, so the next outage starts a fresh
            // grace window.
            if (resultData.Result == LicenceVerifierResult.Available)
            {
                _licenceReaderWriter.ResetWebLicenceErrorDate();
                return new ResultDetails(
                    "",
                    "",
                    resultData.Result,
                    LicenceType.WebMultiLicence,
                    null);
            }

            // Blocked and WorkplaceCountExceeded keep their result; Blocked drops the details
            // while the workplace case passes them on.
            if (resultData.Result == LicenceVerifierResult.Blocked)
            {
                string message = Resources.Blocked;
                return new ResultDetails(
                    message,
                    "",
                    LicenceVerifierResult.Blocked,
                    LicenceType.WebMultiLicence,
                    null);
            }


            if (resultData.Result == LicenceVerifierResult.WorkplaceCountExceeded)
            {
                string message = Resources.WorkplaceCountExceeded;
                return new ResultDetails(
                    message,
                    "",
                    resultData.Result,
                    LicenceType.WebMultiLicence,
                    resultData.Details);
            }

            if (resultData.Result == LicenceVerifierResult.ServerNotReachable ||
                resultData.Result == LicenceVerifierResult.AvailableTemporarily)
            {
                // Outage handling: with a stored error date the grace window decides the outcome;
                // without one the date is recorded now and the check still counts as Available.
                DateTime errorDate;
                bool dateExist = _licenceReaderWriter.HasWebLicenceErrorDate(out errorDate);
                if (dateExist)
                {
                    // The three values are the same elapsed time since the stored error date, in
                    // days, hours and minutes.
                    double secondLastError = DateTime.Now.Subtract(errorDate).TotalDays;
                    double hoursLastError = DateTime.Now.Subtract(errorDate).TotalHours;
                    double minutesLastError = DateTime.Now.Subtract(errorDate).TotalMinutes;
                    string message;

                    //Check Proxy
                    string proxyMessage = Connection.CheckSystemProxy();

                    //avialable temprorailly
                    if (_licenceReaderWriter.IsWebLicenceErrorDateValid())
                    {
                        // Inside the accepted window: while in tolerance the outage is hidden and
                        // Available is returned with no message; otherwise the user is told how
                        // long the licence stays usable.
                        if (_licenceReaderWriter.IsWebLicenceInTolerance())
                        {
                            return new ResultDetails("", "", LicenceVerifierResult.Available, LicenceType.WebMultiLicence, resultData.Details);
                        }
                        // The remaining time is shown in the largest unit with at least one whole
                        // unit left, out of 4 days, 96 hours or 5760 minutes, the same span.
                        // Elapsed values are rounded by Convert.ToInt32: 1.2 days elapsed gives 4
                        // - 1 = 3 days; 3.5 days leaves 0.5, so hours are used, 96 - 84 = 12; 95.5
                        // hours leaves 0.5, so minutes are used, 5760 - 5730 = 30.
                        if (4 - secondLastError >= 1)
                        {
                            message = String.Format(
                                Resources.WebLicenceTemprorailyAvailable,
                                4 - Convert.ToInt32(secondLastError),
                                Resources.Days);
                        }
                        else if (96 - hoursLastError >= 1)
                        {
                            message = String.Format(
                                Resources.WebLicenceTemprorailyAvailable,
                                96 - Convert.ToInt32(hoursLastError),
                                Resources.Hours);
                        }
                        else
                        {
                            message = String.Format(
                                Resources.WebLicenceTemprorailyAvailable,
                                5760 - Convert.ToInt32(minutesLastError),
                                Resources.Minutes);
                        }
                        // A proxy hint from Connection.CheckSystemProxy, if any, is appended after
                        // a blank line.
                        if(!string.IsNullOrEmpty(proxyMessage))
                        {
                            message = message + Environment.NewLine + Environment.NewLine + proxyMessage;
                        }
                        // The tooltip gets the rounded elapsed days, and the result becomes
                        // AvailableTemporarily even when the service reported ServerNotReachable.
                        return new ResultDetails(
                            message,
                            String.Format(
                                Resources.WebLicenceTemprorailyAvailableTooltip,
                                Convert.ToInt32(secondLastError)),
                            LicenceVerifierResult.AvailableTemporarily,
                            LicenceType.WebMultiLicence,
                            resultData.Details);
                    }

                    // Past the accepted window the licence is refused: key 10176 is named with the
                    // ForFCC text and any other key by its program name, and the proxy hint is
                    // appended the same way.
                    message = String.Format(
                        Resources.WebLicenceServerError,
                        prgKey == 10176 ? Resources.ForFCC : Zennelia.Licensing.Helper.Tools.GetProgramNameByProgramKey(prgKey),
                        4);
                    if (!string.IsNullOrEmpty(proxyMessage))
                    {
                        message = message + Environment.NewLine + Environment.NewLine + proxyMessage;
                    }
                    return new ResultDetails(
                        message,
                        String.Format(
                            Resources.WebLicenceTemprorailyAvailableTooltip,
                            Convert.ToInt32(secondLastError)),
                        LicenceVerifierResult.NotAvailable,
                        LicenceType.WebMultiLicence,
                        resultData.Details);
                }

                // First unreachable result with no stored date: record now as the start of the
                // grace window and let the program run.
                _licenceReaderWriter.SetWebLicenceErrorDate(DateTime.Now);
                return new ResultDetails(
                    "",
                    "",
                    LicenceVerifierResult.Available,
                    LicenceType.WebMultiLicence,
                    resultData.Details);

            }

            // No base licence left is reported as NotAvailable with its own message and the
            // details.
            if (resultData.Result == LicenceVerifierResult.NoBaseLicenceLeft)
            {
                var message = Resources.NoBaseLicencesLeft;
                return new ResultDetails(
                    message,
                    "",
                    LicenceVerifierResult.NotAvailable,
                    LicenceType.WebMultiLicence,
                    resultData.Details);
            }

           // Every other result, such as NotAvailable, ends here with the program name prefixed to
           // the generic message.
           var msg = Zennelia.Licensing.Helper.Tools.GetProgramNameByProgramKey(prgKey) + ": " + Resources.LicenceNotAvailableWeb;
            return new ResultDetails(
                msg,
                Resources.LicenceNotAvailableWebTooltip,
                LicenceVerifierResult.NotAvailable,
                LicenceType.WebMultiLicence,
                resultData.Details);
        }

        public LicenceType GetLicenceType()
        {
            return LicenceType.WebMultiLicence;
        }

        /// <summary>
        /// Releases this program's web licence together with any option keys queued in
        /// LicenceVerifier.AdditionalKeysToRelease. The queue is cleared only after a service call
        /// returns; if the call throws, the error is logged and the keys stay queued.
        /// </summary>
        public void LicenceRelease(int prgKey)
        {
            try
            {
                Logging.Log(LogType.Debug, "LicenceRelease:" + prgKey);
                LicenceVerifier.LicenceCheckSyncronizer.GetMutexOwnage(false);
                Logging.Log(LogType.Debug, "AdditionalKeysToRelease: " + string.Join(",", LicenceVerifier.AdditionalKeysToRelease));
                CustomerLicenceData licenceData = new CustomerLicenceData(Zennelia.Licensing.Common.Tools.GetCustomerNumber(), GetHashIdentifier(), prgKey, LicenceVerifier.AdditionalKeysToRelease);
                // When other instances of the same program still run, the program licence is kept
                // for them and only the queued option keys are released, with PrgKey set to -1;
                // with nothing queued no call is made.
                if (Zennelia.Licensing.Helper.Tools.HasMultipleRunningInstances(prgKey))
                {
                    if (LicenceVerifier.AdditionalKeysToRelease.Any())
                    {
                        licenceData.PrgKey = -1;//-1 if only licence options and no multilicence
                        _licenseService.ReleaseWebLicence(licenceData);
                        LicenceVerifier.AdditionalKeysToRelease.Clear();
                        Logging.Log(LogType.Debug, "Released options only");
                    }
                    return;
                }
                Logging.Log(LogType.Debug, "ReleaseWebLicence");
                // The release call depends on whether an Fcc program instance is running: if so
                // ReleaseWebLicence, otherwise ReleaseWebLicenceWithFcc.
                if (Zennelia.Licensing.Helper.Tools.HasRunningInstance((int)Programs.Fcc))
                {
                    _licenseService.ReleaseWebLicence(licenceData);
                }
                else
                {
                    _licenseService.ReleaseWebLicenceWithFcc(licenceData);
                }
                LicenceVerifier.AdditionalKeysToRelease.Clear();
                Logging.Log(LogType.Debug, "AdditionalKeysToRelease.Clear");
            }
            catch (FaultException e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }
            catch (Exception e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }
        }
        public bool IsDongleType()
        {
            return false;
        }
        private static string GetHashIdentifier()
        {
            return Security.UniqueIdentifier.GetValue();
        }



        /// <summary>
        /// Static release helpers build their own service client and log errors instead of
        /// throwing. ReleaseAll uses this machine's identifier with ReleaseWebLicence;
        /// ReleaseAllInternal takes the identifier from the caller and uses
        /// ReleaseWebLicenceWithFcc.
        /// </summary>
        public static void ReleaseAll(int prgKey)
        {
            try
            {
                CustomerLicenceData licenceData = new CustomerLicenceData(Zennelia.Licensing.Common.Tools.GetCustomerNumber(), GetHashIdentifier(), prgKey, null);
                LicenseServiceImpl licenseService = new LicenseServiceImpl();
                licenseService.ReleaseWebLicence(licenceData);
            }
            catch (FaultException e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }
            catch (Exception e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }
        }
        public static void ReleaseAllInternal(int prgKey, string hasIdentifier)
        {
            try
            {
                CustomerLicenceData licenceData = new CustomerLicenceData(Zennelia.Licensing.Common.Tools.GetCustomerNumber(), hasIdentifier, prgKey, null);
                LicenseServiceImpl licenseService = new LicenseServiceImpl();
                licenseService.ReleaseWebLicenceWithFcc(licenceData);
            }
            catch (FaultException e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }
            catch (Exception e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }
        }


        /// <summary>
        /// Releases several keys in one request: PrgKey is 0 in the licence data and the keys
        /// travel in the separate list.
        /// </summary>
        public static void ReleaseMultiple(List<int> prgKeys)
        {
            try
            {
                CustomerLicenceData licenceData = new CustomerLicenceData(Zennelia.Licensing.Common.Tools.GetCustomerNumber(), GetHashIdentifier(), 0, null);
                LicenseServiceImpl licenseService = new LicenseServiceImpl();
                licenseService.ReleaseMultiple(licenceData, prgKeys);
            }
            catch (FaultException e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }
            catch (Exception e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }
        }

        /// <summary>
        /// Same as ReleaseMultiple, but with an identifier supplied by the caller instead of this
        /// machine's.
        /// </summary>
        public static void ReleaseMultipleInternal(List<int> prgKeys, string hasIdentifier)
        {
            try
            {
                CustomerLicenceData licenceData = new CustomerLicenceData(Zennelia.Licensing.Common.Tools.GetCustomerNumber(), hasIdentifier, 0, null);
                LicenseServiceImpl licenseService = new LicenseServiceImpl();
                licenseService.ReleaseMultiple(licenceData, prgKeys);
            }
            catch (FaultException e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }
            catch (Exception e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }
        }
    }
}
