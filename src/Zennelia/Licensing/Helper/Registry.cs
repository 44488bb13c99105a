using Microsoft.Win32;

namespace Zennelia.Licensing.Helper
{
    /// <summary>
    /// Registry-Schlüssel der Lizenzprüfung unter HKCU.
    /// </summary>
    internal static class Registry
    {
        internal static readonly string LicensingKey = Zennelia.Common.Registry.ZenneliaKey + @"\Globals\Licensing";

        internal static RegistryKey GetLicensingKey()
        {
            return Microsoft.Win32.Registry.CurrentUser.CreateSubKey(LicensingKey);
        }

        /// <summary>
        /// Je Zusatzmodul der Tag, an dem der Demohinweis zuletzt gezeigt wurde.
        /// </summary>
        internal static RegistryKey GetDemoRootKey()
        {
            return Microsoft.Win32.Registry.CurrentUser.CreateSubKey(LicensingKey + @"\Demo");
        }
    }
}
