/*
 * Static wrapper over the Windows registry, always using the 32-bit view, for the application's
 * configuration. It holds constants for key paths and value names below one product key in
 * SOFTWARE, and helpers that read and write values in the CurrentUser and LocalMachine hives. Most
 * getters read one value. The settings getters prefer a CurrentUser value, then the LocalMachine
 * value, then the caller's default. Per-user writes go to CurrentUser and create the key when it
 * is missing, while server values are written under LocalMachine. It also decodes colour tables
 * stored as binary values and reads proxy settings, decrypting the stored password when it is
 * flagged as coded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Zennelia;
using Zennelia.Security;


namespace Zennelia.Common
{
    /// <summary>
    /// Summary description for Registry.
    /// </summary>
    public class Registry
    {
        #region Constants

        /// <summary>
        /// LocalMachine key read only by GetDormebexGroup; it is separate from the ZenneliaKey tree
        /// below.
        /// </summary>
        public static readonly string KeyDormebex = @"SOFTWARE\Dormebex Engineering Group\Zennelia";
        /// <summary>
        /// Name of the key below SOFTWARE that every other key path in this class, except
        /// KeyDormebex, hangs from.
        /// </summary>
        private const string InstallZenneliaName = "Valsatec + Beldevan GmbH";
        public static readonly string ZenneliaKey = "SOFTWARE\\" + InstallZenneliaName;

        /// <summary>
        /// Key tree used in both hives: Globals, with Server, Directories, Settings and
        /// AdminSettings below it, and Units below Settings. All paths are relative to the hive
        /// root.
        /// </summary>
        private static readonly string KeyGlobals = ZenneliaKey + "\\Globals";
        private static readonly string KeyServer = ZenneliaKey + "\\Globals\\Server";
        private static readonly string KeyDirectories = ZenneliaKey + "\\Globals\\Directories";
        private static readonly string KeySettings = ZenneliaKey + "\\Globals\\Settings";
        private static readonly string KeyAdminSettings = ZenneliaKey + "\\Globals\\AdminSettings";
        private static readonly string KeyUnits = KeySettings + "\\Units";

        /// <summary>
        /// Value names inside the keys above. Most are read or written by the members below, and
        /// callers may pass the others to the generic accessors.
        /// </summary>
        public const string ValueReleasePath = "current";
        public const string ValueExePath = "ExePath";
        public const string ValueRootPath = "RootPath";
        public const string ValueDataPath = "DataPath";
        public const string ValueImportExportPath = "ImportExportPath";
        public const string ValueTmpPath = "TmpPath";
        public const string ValueInstallPath = "InstallPath";
        public const string ValueUserPath = "UserPath";
        public const string ValueBasePath = "BasePath";
        public const string ValueBackupPath = "BackupPath";
        public const string ValueProjectFolderPath = "projectFolderPath";
        public const string ValueSideInstallations = "SideInstallations";
        public const string ValueEnforcedProjectFolder = "EnforcedProjectFolder";
        /// <summary>
        /// Read once from LocalMachine when the class is first used, so later registry changes are
        /// not seen. It is empty when the value is missing, and null when the value is stored as
        /// something other than a string.
        /// </summary>
        public static string EnforcedProjectFolder = GetLmValue(KeyDirectories, "EnforcedProjectFolder", "") as string;

        public const string ValueScreenColors = "GrfColors";
        public const string ValuePrintColors = "GrfColorsPrint";
        public const string ValueCoolLook = "CoolLook";
        public const string ValueDbVersion = "DBVersion";
        public const string ValueDlgModal = "DlgModal";
        public const string ValueGrfAlwaysRedraw = "GrfAlwaysRedraw";
        public const string ValueGrfBckColor = "GrfBckColor";
        public const string ValueLanguageOut = "LanguageOut";
        public const string ValueLanguageShell = "LanguageShell";
        public const string ValueMruCount = "MRUCount";
        public const string ValueOutputDecimal = "OutputDecimal";
        public const string ValueOutputDecimalPoint = "OutputDecimalPoint";
        public const string ValueSaveAs = "SaveAs";
        public const string ValueSmartApply = "SmartApply";
        public const string ValueTreeReactsOnClick = "TreeReactsOnClick";
        public const string ValueUndoStackSize = "UndoStackSize";
        public const string ValueUseGreyHatch = "UseGreyHatch";
        public const string ValueUseOpenGlHwA = "UseOpenGlHwA";
        public const string ValueUseTemplate = "UseTemplate";
        public const string ValueFSN = "FSN";
        public const string ValueFSNAdmin = "FSNAdmin";
        public const string ValueZenneliaInternal = "ZenneliaInternal";
        public const string ValueCheckExecutablePath = "CheckExecutablePath";

        public const string DownloadProxy = "DownloadProxy";
        public const string DownloadProxyPassword = "DownloadProxyPassword";
        public const string DownloadProxyUsername = "DownloadProxyUsername";
        public const string NoSystemProxyCheck = "NoSystemProxyCheck";
        public const string DownloadProxyPWCoded = "DownloadProxyPWCoded";
        public const string ValueInstallZennelia = "InstallZennelia";
        public const string ValueFavourSideInstallation = "FavourSideInstallation";

        #endregion

        #region GenInfo

        /// <summary>
        /// Install-wide paths are read from LocalMachine. Each "as string" yields null when the
        /// stored value has another type, and "" when the key or value is missing.
        /// </summary>
        public static string ReleasePath
        {
            get
            {
                return GetLmValue(KeyDirectories, ValueReleasePath, "") as string;
            }
        }

        public static string ExePath
        {
            get
            {
                return GetLmValue(KeyDirectories, ValueExePath, "") as string;
            }
        }

        public static string DataPath
        {
            get
            {
                // DataPath is the one unsuffixed path property here that reads and writes
                // CurrentUser instead of LocalMachine.
                return GetCuValue(KeyDirectories, ValueDataPath, "") as string;
            }
            set
            {
                // PrepareOutPath ensures a trailing backslash, and a null value is written as an
                // empty string.
                SetCuValue(KeyDirectories, ValueDataPath, PrepareOutPath(value), RegistryValueKind.String);
            }
        }

        public static string TmpPath
        {
            get
            {
                return GetLmValue(KeyDirectories, ValueTmpPath, "") as string;
            }
        }
        
        public static string UserPath
        {
            get
            {
                return GetLmValue(KeyDirectories, ValueUserPath, "") as string;
            }
        }

        public static string BasePath
        {
            get
            {
                return GetLmValue(KeyDirectories, ValueBasePath, "") as string;
            }
        }

        public static string InstallPath
        {
            get
            {
                return GetLmValue(KeyDirectories, ValueInstallPath, "") as string;
            }
        }

        public static string ProjectFolderPath
        {
            get
            {
                return GetLmValue(KeyServer, ValueProjectFolderPath, "") as string;
            }
        }

        /// <summary>
        /// The CU-suffixed properties are the per-user counterparts of the LocalMachine paths
        /// above, readable and writable in CurrentUser only. Nothing merges the two, so BasePath
        /// and BasePathCU can differ.
        /// </summary>
        public static string BasePathCU
        {
            get
            {
                return GetCuValue(KeyDirectories, ValueBasePath, "") as string;
            }
            set
            {
                SetCuValue(KeyDirectories, ValueBasePath, PrepareOutPath(value), RegistryValueKind.String);
            }
        }

        public static string TmpPathCU
        {
            get
            {
                return GetCuValue(KeyDirectories, ValueTmpPath, "") as string;
            }
            set
            {
                SetCuValue(KeyDirectories, ValueTmpPath, PrepareOutPath(value), RegistryValueKind.String);
            }
        }
        
        public static string UserPathCU
        {
            get
            {
                return GetCuValue(KeyDirectories, ValueUserPath, "") as string;
            }
            set
            {
                SetCuValue(KeyDirectories, ValueUserPath, PrepareOutPath(value), RegistryValueKind.String);
            }
        }

        public static string ImportExportPathCU
        {
            get
            {
                return GetCuValue(KeyDirectories, ValueImportExportPath, "") as string;
            }
            set
            {
                SetCuValue(KeyDirectories, ValueImportExportPath, PrepareOutPath(value), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Gets the registry entry of the given name for the hard-coded directories key.
        /// </summary>
        public static string GetDirectoryCU(string regValue)
        {
            // Generic per-user directory read for value names without a dedicated property. It
            // returns "" when the value is absent.
            return GetCuValue(KeyDirectories, regValue, "") as string;
        }

        /// <summary>
        /// Sets the registry entry of the given name for the hard-coded directories key.
        /// </summary>
        public static void SetDirectoryCU(string regValue, string directory)
        {
            SetCuValue(KeyDirectories, regValue, PrepareOutPath(directory), RegistryValueKind.String);
        }

        /// <summary>
        /// Deletes the registry entry with the given name from the hard-coded directories key.
        /// </summary>
        /// <param name="regValue"></param>
        public static void DeleteDirectoryCU(string regValue)
        {
            // Deleting a value or key that does not exist is silently ignored.
            DeleteCuValue(KeyDirectories, regValue);
        }

        public static string RootPath
        {
            get
            {
                return GetLmValue(KeyDirectories, ValueRootPath, "") as string;
            }
        }

        public static string LocalComputer
        {
            get
            {
                return GetLmValue(KeyServer, ValueLocalComputer, "") as string;
            }
        }

        /// <summary>
        /// The CurrentUser value wins. If it is absent, the LocalMachine value is used, with
        /// defaultValue as the preset. For example, with no user value and a machine value of 50,
        /// the result is 50. With neither, the boxed defaultValue comes back. A stored string or
        /// binary value makes the int? cast throw.
        /// </summary>
        public static int GetSettings(string keyName, int defaultValue)
        {
            int? retval = (int?)(GetCuValue(KeySettings, keyName)
                ?? GetLmValue(KeySettings, keyName, defaultValue));
            return retval.GetValueOrDefault(defaultValue);
        }

        public static void DeleteCuSetting(string keyName)
        {
            DeleteCuValue(KeySettings, keyName);
        }

        public static bool CuSettingExists(string keyName)
        {
            // True only when the user hive itself holds the value. A machine-wide value does not
            // count.
            return GetCuValue(KeySettings, keyName) != null;
        }

        public static void SetSettings(string keyName, string value)
        {
            SetCuValue(KeySettings, keyName, value, RegistryValueKind.String);
        }

        public static void SetSettings(string keyName, byte[] data)
        {
            SetCuValue(KeySettings, keyName, data, RegistryValueKind.Binary);
        }

        /// <summary>
        /// Reads only from CurrentUser, under Settings\Units\&lt;unitName&gt;. There is no
        /// LocalMachine fallback, and a non-string value makes the cast throw.
        /// </summary>
        public static string GetUnits(string unitName, string keyName, string defaultValue)
        {
            string key = KeyUnits + "\\" + unitName;
            object value = GetCuValue(key, keyName);
            if (value != null)
                return (string)value;
            else
                return defaultValue;
        }

        public static string GetSettings(string keyName, string defaultValue)
        {
            // Same CurrentUser-then-LocalMachine order as the int overload. A DWORD value makes
            // the string cast throw.
            string retval = (string)(GetCuValue(KeySettings, keyName)
                ?? GetLmValue(KeySettings, keyName, defaultValue));
            if (retval != null)
                return retval;
            else
                return defaultValue;
        }

        public static object GetSettings(string keyName)
        {
            // Returns the raw stored object, whatever its registry kind, or null when neither hive
            // has the value.
            return GetCuValue(KeySettings, keyName) ?? GetLmValue(KeySettings, keyName, null);
        }

        public static string GetSettingsLM(string keyName, string defaultValue)
        {
            // Reads LocalMachine only, so user overrides written by SetSettings are ignored.
            string retval = (string)GetLmValue(KeySettings, keyName, defaultValue);
            if (retval != null)
                return retval;
            else
                return defaultValue;

        }
        public static int GetSettingsLM(string keyName, int defaultValue)
        {
            int? retval = (int?)GetLmValue(KeySettings, keyName, defaultValue);
            return retval.GetValueOrDefault(defaultValue);
        }

        public static int GetAdminSettingsLM(string keyName, int defaultValue)
        {
            // AdminSettings is read from LocalMachine only, and there is no per-user counterpart.
            int? retval = (int?)GetLmValue(KeyAdminSettings, keyName, defaultValue);
            return retval.GetValueOrDefault(defaultValue);
        }

        public static void SetSettings(string keyName, int value)
        {
            SetCuValue(KeySettings, keyName, value, RegistryValueKind.DWord);
        }

        public static string GetDormebexGroup(string value)
        {
            // Reads from the separate KeyDormebex key in LocalMachine, not from the ZenneliaKey
            // tree.
            return GetLmValue(KeyDormebex, value, "") as string;
        }

        public static bool IsZenneliaInternal()
        {
            // True only when the CurrentUser value is the string "1". A DWORD 1 is not a string,
            // so it gives false.
            string value = GetCuValue(KeyGlobals, ValueZenneliaInternal, "0") as string;
            return (value != null) && (value == "1");
        }

        public static bool IsCheckExecutablePath()
        {
            // The preset of 1 makes this true when the value is absent. Only a DWORD 1 counts; a
            // string "1" gives false.
            object value = GetCuValue(KeySettings, ValueCheckExecutablePath, 1);
            return (value is int) && ((int)value == 1);
        }

        public static bool IsInstallZennelia()
        {
            object value = GetCuValue(KeySettings, ValueInstallZennelia, 1);
            return (value is int) && ((int)value == 1);
        }

        public static void SetServerValue(string valueName, int value)
        {
            // Server values are written into the LocalMachine hive, opened writable.
            SetLmValue(KeyServer, valueName, value, RegistryValueKind.DWord);
        }

        public static void SetServerValue(string valueName, string value)
        {
            SetLmValue(KeyServer, valueName, value, RegistryValueKind.String);
        }

        public static object GetServerValue(string valueName, object defaultValue)
        {
            // Per-user server values override machine values, and defaultValue is used only when
            // both are absent.
            return GetCuValue(KeyServer, valueName, null) 
                        ?? GetLmValue(KeyServer, valueName, defaultValue); 
        }

        public const string ValueLocalComputer = "localComputer";

        /// <summary>
        /// Every path written by this class passes through here. A null path becomes "", and any
        /// other path gets a trailing backslash from Facilities.AssureBackslash.
        /// </summary>
        private static string PrepareOutPath(string path)
        {
            if (path != null)
                return Facilities.AssureBackslash(path);
            else
                return "";
        }

        public static int[] GetScreenColors()
        {
            return GetColors(ValueScreenColors);
        }

        public static int[] GetPrintColors()
        {
            return GetColors(ValuePrintColors);
        }

        /// <summary>
        /// Looks for a binary value, first in CurrentUser and then in LocalMachine. The
        /// LocalMachine preset of 0 is not a byte[], so a missing value yields null. Every 4 bytes
        /// become one int in machine byte order: 12 bytes give 3 colours, and 10 bytes give 2, with
        /// the trailing bytes ignored.
        /// </summary>
        private static int[] GetColors(string key)
        {
            byte[] ba = GetCuValue(KeyGlobals, key) as byte[] ?? GetLmValue(KeyGlobals, key, 0) as byte[];
            if (ba != null)
            {
                int count = ba.Length / 4;
                int[] retval = new int[count];
                for (int i = 0; i < count; i++)
                {
                    retval[i] = BitConverter.ToInt32(ba, i * 4);
                }
                return retval;
            }
            return null;
        }

        /// <summary>
        /// Returns the preset both when the key is missing and when the value is missing in an
        /// existing key.
        /// </summary>
        private static object GetLmValue(string regKey, string regValue, object preset)
        {
            RegistryKey key = GetLmSubKey(regKey, false);
            if (key != null)
                return key.GetValue(regValue, preset);
            else
                return preset;
        }
        private static object GetCuValue(string regKey, string regValue, object preset)
        {
            RegistryKey key = GetCuSubKey(regKey, false);
            if (key != null)
                return key.GetValue(regValue, preset);
            else
                return preset;
        }

        /// <summary>
        /// Returns null when absent, instead of a preset, so callers can chain a LocalMachine
        /// fallback with ??.
        /// </summary>
        private static object GetCuValue(string regKey, string regValue)
        {
            RegistryKey key = GetCuSubKey(regKey, false);
            if (key != null)
                return key.GetValue(regValue);
            else
                return null;
        }

        private static void SetCuValue(string regKey, string regValue, object value, RegistryValueKind kind)
        {
            // Opens the key writable, and if it does not exist yet, creates it together with any
            // missing parent keys.
            RegistryKey baseKey = GetCuSubKey(regKey, true) ?? CreateCuSubKey(regKey);
            if (baseKey != null)
                baseKey.SetValue(regValue, value, kind);
        }

        private static void DeleteCuValue(string regKey, string regValue)
        {
            RegistryKey baseKey = GetCuSubKey(regKey, true);
            if (baseKey != null)
                baseKey.DeleteValue(regValue, false);
        }

        private static void SetLmValue(string regKey, string regValue, object value, RegistryValueKind kind)
        {
            RegistryKey baseKey = GetLmSubKey(regKey, true) ?? CreateCuSubKey(regKey);
            if (baseKey != null)
                baseKey.SetValue(regValue, value, kind);
        }

        /// <summary>
        /// The using declaration closes the hive handle on return. The opened subkey is a separate
        /// handle for the caller, and it is null when the key does not exist.
        /// RegistryView.Registry32 selects the 32-bit registry view on 64-bit Windows.
        /// </summary>
        public static RegistryKey GetLmSubKey(string subKey, bool writeable)
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            return baseKey.OpenSubKey(subKey, writeable);
        }

        public static RegistryKey GetClassesSubKey(string subKey, bool writeable)
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);
            return baseKey.OpenSubKey(subKey, writeable);
        }

        public static RegistryKey GetCuSubKey(string subKey, bool writeable)
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            return baseKey.OpenSubKey(subKey, writeable);
        }

        private static RegistryKey CreateCuSubKey(string subKey)
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
            return baseKey.CreateSubKey(subKey);
        }

        public static string GetProxyData(RegistryKey baseKey, string key)
        {
            // Looks in Settings under the given base key first. If that key or value is missing,
            // it looks in LocalMachine. A value found nowhere gives "".
            RegistryKey proxyKey = baseKey.OpenSubKey(KeySettings);
            if (proxyKey?.GetValue(key) == null)
            {
                baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                proxyKey = baseKey.OpenSubKey(KeySettings);
            }
            if (proxyKey?.GetValue(key) != null)
            {
                // ToString turns a DWORD into its decimal text, which is what lets
                // IsDownloadProxyPwCoded compare with "1".
                string retVal = proxyKey.GetValue(key).ToString();
                if (key == DownloadProxyPassword)
                {
                    // The password is decrypted only when the coded flag is set. If decryption
                    // throws, the stored text is returned as is.
                    if (IsDownloadProxyPwCoded())
                    {
                        try
                        {
                            Encrypter encrypter = new Encrypter();
                            return encrypter.Decrypt(retVal);
                        }
                        catch (Exception)
                        {
                            
                        }
                    }
                }
                return retVal;
            }

            return "";
        }

        private static bool IsDownloadProxyPwCoded()
        {
            // Reads the flag through GetProxyData starting from LocalMachine. Because the key
            // asked for is not the password key, this does not call itself again.
            return GetProxyData(Microsoft.Win32.Registry.LocalMachine, DownloadProxyPWCoded) == "1";
        }

        /// <summary>
        /// gets the name of the build server from the registry
        /// </summary>
        /// <returns></returns>
        public static string GetBuildServerHost()
        {
            // default value for the case there is no configuration of the name
            string buildServerHost = "buildhost.example";
            // this is the literal registry path, where the information about the build servers host resides
            string registryPath32Bit = ZenneliaKey + @"\Intern\ZenneliaServer";
            // we always want to check for the 32bit registry, as we are a 32 bit app host
            // and old values might have been written in the 32bit space
            using RegistryKey oldKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            // The fallback host name is used both when the key is missing and when the key exists
            // without a "Name" value.
            RegistryKey classKey = oldKey.OpenSubKey(registryPath32Bit);
            if (classKey != null)
            {
                buildServerHost = classKey.GetValue("Name", "buildhost.example").ToString();
            }
            return buildServerHost;
        }
    }

    #endregion
}
