/*
 * Reads, writes and deletes registry values in the 32-bit registry view, mostly under fixed vendor
 * subkeys of HKCU and HKLM. Almost all reads and writes go through GetRegValue and SetRegValue;
 * the named wrappers only fix the key path and the hive. A value with the same name under the HKLM
 * AdminSettings key acts as a lock. Current-user reads then return the HKLM value, and
 * current-user writes store the HKLM value instead of the given one. Reads return text, or null
 * when the key or value is missing. Writes report failure as false, and the void wrappers drop
 * that result.
 */
using System;
using System.Data;
using System.Linq;
using Microsoft.Win32;

namespace SelroVo.Registry
{
    public static class Functions
    {
        /// <summary>
        /// Value names are compared case-insensitively through upper-invariant text; a missing key
        /// gives false.
        /// </summary>
        public static bool RegistryValueExist(string keyName, string valueName, RegistryHive selection)
        {
            var key = GetRegistryBaseKey(keyName, false, selection);

            if (key == null)
            {
                return false;
            }

            return key.GetValueNames().Any(vName => vName.ToUpperInvariant() == valueName.ToUpperInvariant());
        }

        /// <summary>
        /// The view defaults to Registry32; OpenSubKey returns null when the subkey does not exist,
        /// and callers test for that null.
        /// </summary>
        public static RegistryKey GetRegistryBaseKey(string key, bool writable, RegistryHive selection,
            RegistryView registryView = RegistryView.Registry32)
        {
            var rkey = RegistryKey.OpenBaseKey(selection, registryView);

            return rkey.OpenSubKey(key, writable);
        }

        private static RegistryKey GetRegistryKeyHklm(string key, bool writable)
        {
            var rkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

            return rkey.OpenSubKey(key, writable);
        }

        private static RegistryKey GetRegistryKeyHkcu(string key, bool writable)
        {
            var rkey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

            return rkey.OpenSubKey(key, writable);
        }

        /// <summary>
        /// Only the ClassesRoot, CurrentUser and LocalMachine hives are handled; any other hive
        /// returns false without writing anything.
        /// </summary>
        public static bool SetRegValue(string keyName, string valueName, RegistryHive selection, object value, bool checkLock = true)
        {
            string valueFromHklm;
            RegistryKey key;

            switch (selection)
            {
                case RegistryHive.ClassesRoot:
                    key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
                    break;
                case RegistryHive.CurrentUser:
                    // A lock replaces the caller's value: writing 5 while HKLM AdminSettings holds
                    // "3" under the same name stores the string "3" in HKCU. Passing checkLock
                    // false skips this rule.
                    if (checkLock && CheckLockValue(valueName, out valueFromHklm))
                    {
                        value = valueFromHklm;
                    }
                    key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                    break;
                case RegistryHive.LocalMachine:
                    key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    break;
                default:
                    return false;
            }

            try
            {
                // When the key cannot be opened for writing, it is created together with any
                // missing parent keys; exceptions such as denied access to HKLM are logged and
                // return false.
                var regSoftware = key.OpenSubKey(keyName, true) ?? key.CreateSubKey(keyName, RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (regSoftware == null)
                {
                    return false;
                }

                regSoftware.SetValue(valueName, value);

                return true;
            }
            catch (Exception ex)
            {
                Logging.Default.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// These wrappers ignore SetRegValue's bool result, so a failed write shows up only in the
        /// log.
        /// </summary>
        public static void SetZenneliaCuManagement(string valueName, object value)
        {
            SetRegValue("Software\\Valsatec + Beldevan GmbH\\Management", valueName, RegistryHive.CurrentUser, value);
        }

        public static void SetZenneliaCuSettings(string valueName, object value)
        {
            SetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\Settings", valueName, RegistryHive.CurrentUser, value);
        }

        public static void SetZenneliaLMSettings(string valueName, object value)
        {
            SetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\Settings", valueName, RegistryHive.LocalMachine, value);
        }

        public static void SetZenneliaLMAdminSettings(string valueName, object value)
        {
            SetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\AdminSettings", valueName, RegistryHive.LocalMachine, value);
        }

        /// <summary>
        /// Deleting a value from AdminSettings removes the lock for that name; a missing value is
        /// ignored, and a missing key is skipped by the null check.
        /// </summary>
        public static void DeleteZenneliaLMAdminSettings(string valueName)
        {
            var reg = GetRegistryKeyHklm("Software\\Valsatec + Beldevan GmbH\\Globals\\AdminSettings", true);
            reg?.DeleteValue(valueName, false);
        }

        public static void SetZenneliaCuDirectories(string valueName, object value)
        {
            SetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\Directories", valueName, RegistryHive.CurrentUser,
                value);
        }

        public static void SetZenneliaLmDirectories(string valueName, object value)
        {
            SetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\Directories", valueName, RegistryHive.LocalMachine,
                value);
        }

        public static int GetZenneliaCuSettingsInt(string valueName, int defaultValue = 0)
        {
            var tmp = GetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\Settings", valueName,
                RegistryHive.CurrentUser);

            // A missing or empty value gives defaultValue, while text that is not a number makes
            // Convert.ToInt32 throw a FormatException.
            return string.IsNullOrEmpty(tmp) ? defaultValue : Convert.ToInt32(tmp);
        }

        public static string GetZenneliaCuSettings(string valueName)
        {
            return GetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\Settings", valueName,
                RegistryHive.CurrentUser);
        }

        public static int GetZenneliaCuManagementInt(string valueName)
        {
            var tmp = GetRegValue("Software\\Valsatec + Beldevan GmbH\\Management", valueName, RegistryHive.CurrentUser);

            try
            {
                // A missing value (null) converts to 0, and text that is not a number is caught
                // and also gives 0.
                return Convert.ToInt32(tmp);
            }
            catch
            {
                return 0;
            }
        }

        public static bool RegValueExists(string valueName, RegistryHive hive)
        {
            // Only the Settings key is checked. For CurrentUser a locked name counts as present
            // even when HKCU lacks it, and hives other than CurrentUser or LocalMachine always
            // give false.
            var tmp = GetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\Settings", valueName, hive);

            return tmp != null;
        }

        public static string GetZenneliaCuManagement(string valueName)
        {
            return GetRegValue("Software\\Valsatec + Beldevan GmbH\\Management", valueName, RegistryHive.CurrentUser);
        }
        public static string GetZenneliaLmManagement(string valueName)
        {
            return GetRegValue("Software\\Valsatec + Beldevan GmbH\\Management", valueName, RegistryHive.LocalMachine);
        }

        public static int GetZenneliaLmManagementInt(string valueName)
        {
            // A missing value converts to 0, but text that is not a number throws because nothing
            // catches it here.
            return Convert.ToInt32(GetRegValue("Software\\Valsatec + Beldevan GmbH\\Management", valueName, RegistryHive.LocalMachine));
        }

        public static string GetZenneliaLmSettings(string valueName)
        {
            return GetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\Settings", valueName,
                RegistryHive.LocalMachine);
        }

        public static string GetZenneliaLmDirectories(string valueName)
        {
            return GetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\Directories", valueName,
                RegistryHive.LocalMachine);
        }

        public static string GetZenneliaCuDirectories(string valueName)
        {
            return GetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals\\Directories", valueName,
                RegistryHive.CurrentUser);
        }

        public static string GetZenneliaCuGlobals(string valueName)
        {
            return GetRegValue("Software\\Valsatec + Beldevan GmbH\\Globals", valueName, RegistryHive.CurrentUser);
        }

        /// <summary>
        /// Prüft, ob der in der HKLM definierte Sperrwert vorhanden ist und gibt ggf. diesen zurück.
        /// </summary>
        public static string GetRegValueCU(string keyName, string valueName)
        {
            string valueFromHKLM;
            // A lock wins over the key the caller passed: the HKLM AdminSettings value is returned
            // whatever keyName is.
            if (CheckLockValue(valueName, out valueFromHKLM))
            {
                return valueFromHKLM;
            }

            return GetRegValue(keyName, valueName, RegistryHive.CurrentUser);
        }

        public static bool CheckLockValue(string valueName, out string valueFromHKLM)
        {
            // When no lock exists, the out value stays an empty string and the method returns
            // false.
            valueFromHKLM = string.Empty;
            if (CheckLockValue(valueName))
            {
                valueFromHKLM = GetRegValueLM("Software\\Valsatec + Beldevan GmbH\\Globals\\AdminSettings", valueName);
                return true;
            }

            return false;
        }

        public static bool CheckLockValue(string valueName)
        {
            // A lock exists whenever a value with this name, ignoring case, is present under HKLM
            // AdminSettings; its content does not matter.
            return RegistryValueExist("Software\\Valsatec + Beldevan GmbH\\Globals\\AdminSettings", valueName, RegistryHive.LocalMachine);
        }

        public static string GetRegValueLM(string keyName, string valueName)
        {
            return GetRegValue(keyName, valueName, RegistryHive.LocalMachine);
        }

        public static string GetRegValue(string keyName, string valueName, RegistryHive selection)
        {
            RegistryKey key;

            switch (selection)
            {
                case RegistryHive.CurrentUser:
                    // Wenn in der HKLM ein Sperrwert angelegt ist, wird immer dieser genommen!
                    key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);

                    string valueFromHKLM;
                    // The lock is checked before the HKCU subkey is opened, so a locked value is
                    // returned even when the HKCU key does not exist.
                    if (CheckLockValue(valueName, out valueFromHKLM))
                    {
                        return valueFromHKLM;
                    }
                    break;

                case RegistryHive.LocalMachine:
                    key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    break;

                default:
                    return null;
            }

            var regSoftware = key.OpenSubKey(keyName);
            if (regSoftware == null)
            {
                return null;
            }

            // Wenn noch kein Wert vorhanden ist -> NULL
            if (!regSoftware.GetValueNames().Any(n => String.Equals(n, valueName, StringComparison.InvariantCultureIgnoreCase)))
            {
                return null;
            }
            return regSoftware.GetValue(valueName).ToString();
        }

        public static void DeleteSubkeyTree(string key, RegistryHive regSelection)
        {
            var rkey = RegistryKey.OpenBaseKey(regSelection, RegistryView.Registry32);

            // The whole subtree under the key is deleted; DeleteSubKeyTree throws when the key
            // does not exist.
            rkey.DeleteSubKeyTree(key);
        }

        public static void DeleteEntryLM(string key, string valuename)
        {
            var reg = GetRegistryKeyHklm(key, true);
            reg?.DeleteValue(valuename, false);
        }

        public static void DeleteEntryCU(string key, string valuename)
        {
            var reg = GetRegistryKeyHkcu(key, true);
            reg?.DeleteValue(valuename, false);
        }

        public static void DeleteCUFromHKEY_USERS(string zenneliaKey)
        {
            var rkey = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry32);

            // Goes through every user hive under HKEY_USERS and deletes the given subtree wherever
            // opening it succeeds.
            foreach (var subKey in rkey.GetSubKeyNames())
            {
                using (var key = rkey.OpenSubKey(subKey + "\\" + zenneliaKey, true))
                {
                    if (key != null)
                    {
                        rkey.DeleteSubKeyTree(subKey + "\\" + zenneliaKey, false);
                    }
                }
            }
        }

        public static void ClearCheckStatus()
        {
            // Pending entries are set to empty strings and status entries to the integer 0; each
            // write in this block follows the lock rule in SetRegValue.
            SetZenneliaCuManagement("PatchPending", string.Empty);
            SetZenneliaCuManagement("PatchStatus", 0);
            SetZenneliaCuManagement("ReleasePending", string.Empty);
            SetZenneliaCuManagement("ReleaseStatus", 0);
            SetZenneliaCuManagement("FSOPending", string.Empty);
            SetZenneliaCuManagement("FSOStatus", 0);
            SetZenneliaCuManagement("FSORequired", string.Empty);
        }

        public static bool HasSemaRegistryKey()
        {
            // Only checks that the key exists; it reads no value from it.
            return GetRegistryBaseKey("SOFTWARE\\SEMA", false, RegistryHive.LocalMachine) != null;
        }



        /// <summary>
        /// Erzeugt für jede Release die im Verzeichnis unter "directory" liegt je ein Eintrag
        /// in der Registry unter HKEY_LOCAL_MACHINE/Software/Dormebex Engineering Group/
        /// key: ZenneliaRelease
        /// value: der Name der jew. Release-Ordner (ohne Pfad)
        /// *** Zusatz mit Patch-Info zum Releasenamen (SEMA-886) ***
        /// </summary>
        /// <param name="releaseFolder">Pfad des Releaseordner</param>
        /// <param name="releaseNameWithPatch">Name und optionaler Patchname des Releaseordners (bsp. FSN153 [134])</param>
        /// <param name="installationPath">Das übergeordnete Verzeichnis, in welches Zennelia Software installiert wurde. Mit zennelia Softwarename.</param>
        public static void SetNemGroupValues(string releaseFolder, string releaseNameWithPatch, string installationPath = "")
        {
            // All entries go to HKLM and need write access there; a failed write is only logged,
            // and the remaining writes still run.
            SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "ZenneliaExe", RegistryHive.LocalMachine,
                releaseFolder);
            SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "ZenneliaPlate", RegistryHive.LocalMachine,
                "FLPLT.exe");
            SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "ZenneliaWall", RegistryHive.LocalMachine,
                "FLSCN.exe");
            SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "ZenneliaFoundation", RegistryHive.LocalMachine,
                "FL.FD.exe");
            SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "ZenneliaStart", RegistryHive.LocalMachine,
                "FCC.exe");
            SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "FSNArguments", RegistryHive.LocalMachine,
                "/management");

            var cmdEntry = System.IO.Path.Combine(releaseFolder, "ZenneliaCmd.exe");
            SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "ZenneliaCmd", RegistryHive.LocalMachine,
                cmdEntry);
            // Stores only the last segment of the folder path, for example "FSN153" from
            // "C:\Rel\FSN153"; a trailing separator would yield an empty name.
            SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "ZenneliaRelease", RegistryHive.LocalMachine,
                System.IO.Path.GetFileName(releaseFolder));
            SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "ZenneliaReleaseWithPatch", RegistryHive.LocalMachine,
                releaseNameWithPatch);

            // Without installationPath, the FSN entry is derived from the running executable's
            // folder, except when that executable's path contains the excluded manager name, in
            // which case no FSN entry is written.
            if (string.IsNullOrEmpty(installationPath))
            {
                if (System.Windows.Forms.Application.ExecutablePath.Contains("Zennelia.Internal.Manager"))
                {
                    return;
                }

                var programDirectory =
                    System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);

                if (String.IsNullOrEmpty(programDirectory))
                {
                    return;
                }

                var fsnEntry = System.IO.Path.Combine(programDirectory, "ZenneliaSoftware.exe");
                SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "FSN", RegistryHive.LocalMachine,
                    fsnEntry);
            }
            else
            {
                // With installationPath, the executable is expected in a fixed subfolder below
                // that path rather than beside the running program.
                var fsnEntry = System.IO.Path.Combine(installationPath, "Zennelia.Software", "ZenneliaSoftware.exe");
                SetRegValue(@"Software\Dormebex Engineering Group\Zennelia", "FSN", RegistryHive.LocalMachine,
                    fsnEntry);
            }
        }


        public static void SetPatchResultToRegistry(string valueName, object value)
        {
            // Writes to the same HKCU Management key as SetZenneliaCuManagement, so a lock under
            // AdminSettings overrides the result written here.
            SetRegValue("Software\\Valsatec + Beldevan GmbH\\Management", valueName, RegistryHive.CurrentUser,
                value);
        }
    }
}
