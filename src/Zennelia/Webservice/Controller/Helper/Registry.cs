using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Windows;

namespace Zennelia.Webservice.Controller.Helper
{
    /// <summary>
    /// Class for reading registry settings.
    /// </summary>
    public class Registry
    {
        private const string HovaSubKey = @"Software\HOVA";

        /// <summary>
        /// Reads the hova number from registry.
        /// </summary>
        /// <returns>The hova agent id.</returns>
        public static int? ReadHovaNumberFromRegistry()
        {
            // The key is checked first and then opened again for reading.
            if (SubKeyExist(HovaSubKey, RegistryLocation.CurrentUser))
            {
                using var openSubKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(HovaSubKey);

                if (openSubKey != null)
                {
                    // Convert.ToInt32 turns a missing agentID (null) into 0, so null is returned
                    // only when the HOVA key cannot be opened.
                    return Convert.ToInt32(openSubKey.GetValue("agentID", null));
                }
            }

            return null;
        }

        private const string MotherBoardInfoSubKey = @"HARDWARE\DESCRIPTION\System\BIOS";
        private const string CpuInfoSubKey = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";

        /// <summary>
        /// Get unique identifying infos from computer.
        /// </summary>
        /// <returns>Returns a cocktail of data that identifies this computer unique.</returns>
        public static string GetUniqueIdentifierInfo()
        {
            // Values are joined with no separator, and missing values add "". If neither key
            // exists, the result is an empty string.
            var uniqueIdentifier = string.Empty;

            if (SubKeyExist(MotherBoardInfoSubKey, RegistryLocation.LocalMachine))
            {
                using var openSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(MotherBoardInfoSubKey);

                if (openSubKey != null)
                {
                    // The (string) casts throw InvalidCastException if a value is stored as a
                    // non-string registry type.
                    uniqueIdentifier +=
                        (string)openSubKey.GetValue("BaseBoardManufacturer", "") +
                        (string)openSubKey.GetValue("BaseBoardProduct", "") +
                        (string)openSubKey.GetValue("BaseBoardVersion", "");
                }
            }

            if (SubKeyExist(CpuInfoSubKey, RegistryLocation.LocalMachine))
            {
                using var openSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(CpuInfoSubKey);

                if (openSubKey != null)
                {
                    uniqueIdentifier +=
                        (string)openSubKey.GetValue("Identifier", "") +
                        (string)openSubKey.GetValue("ProcessorNameString", "") +
                        (string)openSubKey.GetValue("BaseBoardVersion", "");
                }
            }

            return uniqueIdentifier;
        }

        /// <summary>
        /// Checks if a subkey exist in a specific registry location.
        /// </summary>
        /// <param name="subKey">The registry subKey.</param>
        /// <param name="location">The registry location.</param>
        /// <returns>True if the subkey exist in the registry else false.</returns>
        private static bool SubKeyExist(string subKey, RegistryLocation location)
        {
            // The key is opened only to test whether it exists.
            Microsoft.Win32.RegistryKey sk;
            
            if (location == RegistryLocation.CurrentUser)
            {
                sk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey);
            }
            else
            {
                sk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKey);
            }

            sk?.Dispose();
            return sk != null;
        }

        private enum RegistryLocation
        {
            CurrentUser,
            LocalMachine
        }
    }
}
