using System.Collections.Generic;

namespace Zennelia.Licensing.Licence
{
    /// <summary>
    /// Anfrage dieses Arbeitsplatzes an den Web-Lizenzdienst; <see cref="LicenseServiceImpl"/> sendet sie als
    /// <see cref="ServiceReference.CustomerLicenceData"/>.
    /// </summary>
    internal class CustomerLicenceData
    {
        internal CustomerLicenceData(int customerNumber, string hashIdentifier, int prgKey, List<int> licenceOptions)
        {
            CustomerNumber = customerNumber;
            HashIdentifier = hashIdentifier;
            PrgKey = prgKey;
            LicenceOptions = licenceOptions;
        }

        internal int CustomerNumber { get; }

        internal string HashIdentifier { get; }

        /// <summary>
        /// -1, wenn nur Zusatzmodule freigegeben werden.
        /// </summary>
        internal int PrgKey { get; set; }

        internal List<int> LicenceOptions { get; }

        internal ServiceReference.CustomerLicenceData ToContract()
        {
            return new ServiceReference.CustomerLicenceData
            {
                CustomerNumber = CustomerNumber,
                HashIdentifier = HashIdentifier,
                PrgKey = PrgKey,
                LicenceOptions = LicenceOptions,
                WindowsUser = System.Environment.UserName,
                ComputerName = System.Environment.MachineName
            };
        }
    }
}
