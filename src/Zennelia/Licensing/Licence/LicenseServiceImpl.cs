/*
 * Implements ILicenseService by forwarding each call to the licence backend client returned by
 * Connection.GetClient. Outgoing CustomerLicenceData is converted with ToContract, and incoming
 * Result values are turned into LicenceVerifierData through ToVerifierData and ToVerifierResult.
 * The class holds no state: every method fetches the client again through GetClient, so a missing
 * connection throws before any data is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennelia.Licensing.Licence.Data;
using Zennelia.Licensing.ServiceReference;

namespace Zennelia.Licensing.Licence
{
    /// <summary>
    /// Web-Lizenzdienst über den Lizenz-Backend-Client. Ohne erreichbaren Server wird eine Ausnahme geworfen,
    /// die die Aufrufer als ServerNotReachable werten.
    /// </summary>
    internal class LicenseServiceImpl : ILicenseService
    {
        /// <summary>
        /// A null client becomes an InvalidOperationException, so every public method throws here
        /// instead of returning a default value.
        /// </summary>
        private static LicenceBackendServiceClient GetClient()
        {
            return Connection.GetClient() ?? throw new InvalidOperationException("Licence server not reachable.");
        }

        public void ReleaseWebLicence(CustomerLicenceData data)
        {
            GetClient().ReleaseWebLicence(data.ToContract());
        }

        public void ReleaseWebLicenceWithFcc(CustomerLicenceData data)
        {
            GetClient().ReleaseWebLicencewithFcc(data.ToContract());
        }

        /// <summary>
        /// The program keys are passed to the server as given, with no filtering or deduplication.
        /// </summary>
        public void ReleaseMultiple(CustomerLicenceData data, List<int> programKeys)
        {
            GetClient().ReleaseMultiple(data.ToContract(), programKeys);
        }

        public bool GetAutoRegister(int customerNumber)
        {
            return GetClient().GetAutoRegister(customerNumber);
        }

        public bool GetUseMachineNameInsteadWindowsUser(int customerNumber)
        {
            return GetClient().GetUseMachineNameInsteadWindowsUser(customerNumber);
        }

        public bool GetUseMachineAndUserNameInsteadWindowsUser(int customerNumber)
        {
            return GetClient().GetUseMachineAndUserNameInsteadWindowsUser(customerNumber);
        }

        public LicenceVerifierData CheckLicenceAvailableWithFcc(CustomerLicenceData data)
        {
            return ToVerifierData(GetClient().CheckLicenceAvailableWithFcc(data.ToContract()));
        }

        /// <summary>
        /// All items are sent in one CheckLicencesAvailable round trip. The server's dictionary
        /// keys are kept as they are, and each value is mapped the same way as the single check.
        /// The keys are unique because the server returns a Dictionary, so ToDictionary cannot
        /// throw on duplicates.
        /// </summary>
        internal Dictionary<int, LicenceVerifierData> CheckLicencesAvailableWithFcc(List<CustomerLicenceData> data)
        {
            return GetClient().CheckLicencesAvailable(data.Select(c => c.ToContract()).ToList()).ToDictionary(c => c.Key, c => ToVerifierData(c.Value));
        }

        /// <summary>
        /// A null result gives a null check result, which maps to NotAvailable. Details keeps the
        /// raw Result, even when it is null. The second argument is always the same
        /// LicenceDataWebMultiLicence built from Detail.NoDetails.
        /// </summary>
        private static LicenceVerifierData ToVerifierData(Result result)
        {
            return new LicenceVerifierData(ToVerifierResult(result?.CheckResult), new LicenceDataWebMultiLicence(Detail.NoDetails, ""))
            {
                Details = result
            };
        }

        /// <summary>
        /// Ein Ergebnis, das hier nicht bekannt ist, heißt: nicht verfügbar.
        /// </summary>
        internal static LicenceVerifierResult ToVerifierResult(LicenceCheckResult? checkResult)
        {
            // A null value also reaches default, so a missing server result reads as NotAvailable,
            // the same as an unknown enum value.
            switch (checkResult)
            {
                case LicenceCheckResult.Available:
                    return LicenceVerifierResult.Available;
                case LicenceCheckResult.NoBaseLicenceLeft:
                    return LicenceVerifierResult.NoBaseLicenceLeft;
                case LicenceCheckResult.Blocked:
                    return LicenceVerifierResult.Blocked;
                case LicenceCheckResult.ServerNotReachable:
                    return LicenceVerifierResult.ServerNotReachable;
                case LicenceCheckResult.WorkplaceCountExceeded:
                    return LicenceVerifierResult.WorkplaceCountExceeded;
                default:
                    return LicenceVerifierResult.NotAvailable;
            }
        }
    }
}
