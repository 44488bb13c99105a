/*
 * Internal web licence service contract: releasing licences for customer data, per-customer flags
 * read by customer number, and an availability check that returns LicenceVerifierData.
 */
using System.Collections.Generic;

namespace Zennelia.Licensing.Licence
{
    /// <summary>
    /// LicenseService Schnittstelle.
    /// </summary>
    internal interface ILicenseService
    {
        void ReleaseWebLicence(CustomerLicenceData data);
        void ReleaseWebLicenceWithFcc(CustomerLicenceData data);
        /// <summary>
        /// Takes the customer data once together with a list of program keys, rather than one call
        /// per key.
        /// </summary>
        void ReleaseMultiple(CustomerLicenceData data, List<int> programKeys);
        bool GetAutoRegister(int customerNumber);
        bool GetUseMachineNameInsteadWindowsUser(int customerNumber);
        bool GetUseMachineAndUserNameInsteadWindowsUser(int customerNumber);
        LicenceVerifierData CheckLicenceAvailableWithFcc(CustomerLicenceData data);
    }
}
