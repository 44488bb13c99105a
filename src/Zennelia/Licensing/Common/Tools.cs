using System.Collections.Generic;
using System.Linq;
using Zennelia.Common;
using Zennelia.Security;

namespace Zennelia.Licensing.Common
{
    /// <summary>
    /// Zugriff der Lizenzprüfung auf Lizenzdaten, Programmliste und Arbeitsplatzkennung.
    /// </summary>
    internal static class Tools
    {
        private static LicenseData _licenseData;

        internal static int GetCustomerNumber()
        {
            return GetLicenseData(false).ClientNumber;
        }

        /// <summary>
        /// reload liest die Systemlizenz neu, sonst wird die zuletzt gelesene verwendet.
        /// </summary>
        internal static LicenseData GetLicenseData(bool reload)
        {
            if (reload || _licenseData == null)
            {
                _licenseData = LicenseData.Instance;
            }

            return _licenseData;
        }

        internal static IEnumerable<BaseProgram> GetPrograms()
        {
            return ProgramList.Instance.Programms.Values;
        }

        internal static bool GetProgramByProgramKey(int programKey, out BaseProgram program)
        {
            program = GetPrograms().FirstOrDefault(c => c.Key == programKey);
            return program != null;
        }

        internal static bool IsDCDongleDeactivated()
        {
            return Zennelia.Common.Registry.GetSettings("DCDongleDeactivated", 0) == 1;
        }

        internal static string GetUniqueIdentifier()
        {
            return UniqueIdentifier.GetValue();
        }

        internal static int GetLanguageShellId()
        {
            return Environment.LanguageShellID;
        }
    }
}
