using System.Collections.Generic;

namespace Zennelia.Security
{
    /// <summary>
    /// Ein Programm oder Feature der Lizenz mit lizenzierter und gekaufter Version ("RR/JJ").
    /// </summary>
    public class LicenseItem
    {
        public LicenseItem(int key, string version, string purchaseVersion)
        {
            Key = key;
            Version = version;
            PurchaseVersion = purchaseVersion;
        }

        public int Key { get; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Version { get; }

        public string PurchaseVersion { get; }

        public int CountLicenses { get; set; } = 1;

        /// <summary>
        /// Vergleicht die lizenzierte Version mit der eines Programms (Jahr zweistellig, Release):
        /// 0 oder mehr heißt, die Lizenz deckt das Programm ab.
        /// </summary>
        public int CompareVersion(int year2Digit, int release)
        {
            var parts = (Version ?? string.Empty).Split('/');
            if (parts.Length != 2 || !int.TryParse(parts[0], out var licensedRelease) || !int.TryParse(parts[1], out var licensedYear))
            {
                return -1;
            }

            return licensedYear != year2Digit ? licensedYear.CompareTo(year2Digit) : licensedRelease.CompareTo(release);
        }
    }

    /// <summary>
    /// Anschrift des Lizenznehmers.
    /// </summary>
    public class CompanyInfo
    {
        public string Company { get; set; }
        public string City { get; set; }
        public string Postal { get; set; }
        public string Street { get; set; }
        public string Country { get; set; }
        public string MailAdress { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
    }

    /// <summary>
    /// Dongles oder Arbeitsplätze (Kennungen) und die Programme, die auf ihnen lizenziert sind.
    /// </summary>
    public class LicenceProgramListItem
    {
        public List<string> Identfiers { get; set; } = new List<string>();

        public List<LicenceProgramItem> Programs { get; set; } = new List<LicenceProgramItem>();
    }

    public class LicenceProgramItem
    {
        public int PrgKey { get; set; }
    }

    public static class LicenseYearNormalizer
    {
        /// <summary>
        /// 2018 ergibt 18; zweistellige Jahre bleiben.
        /// </summary>
        public static int To2DigitYear(int year)
        {
            return year >= 100 ? year % 100 : year;
        }
    }
}
