/*
 * Temporarily mounts another user's registry hive under HKEY_USERS\<SID>, deletes named values
 * from one subkey of it, then unmounts it. GetHiveFile finds the hive through the machine's
 * profile list. DeleteRegistryKeys then enables the restore and backup privileges on the process
 * token through EnablePrivilege, loads the hive with RegLoadKey, edits it through the managed
 * registry API and unloads it in a finally block. The constructor's SID also serves as the mount
 * name, so load, open and unload all address the same subkey.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ElriDex.RegistryWinApi
{
    /// <summary>
    /// Lädt den Registry-Zweig (NTUSER.DAT) eines nicht angemeldeten Benutzers unter HKEY_USERS\&lt;SID&gt;,
    /// damit dessen Werte geändert werden können, und entlädt ihn wieder.
    /// </summary>
    internal class LoadRegistryFromUser
    {
        /// <summary>
        /// Predefined handle value of HKEY_USERS, passed as the parent key to RegLoadKey and
        /// RegUnLoadKey.
        /// </summary>
        private const uint HkeyUsers = 0x80000003;
        private const int TokenAdjustPrivileges = 0x20;
        private const int TokenQuery = 0x8;
        private const int SePrivilegeEnabled = 0x2;
        private const string ManagementKey = @"Software\Valsatec + Beldevan GmbH\Management";

        private readonly string _sid;
        private readonly string _userName;

        /// <summary>
        /// Same layout as the Win32 TOKEN_PRIVILEGES with exactly one LUID_AND_ATTRIBUTES entry;
        /// the 64-bit LUID is split into its low and high halves.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TokenPrivileges
        {
            public int Count;
            public uint LuidLow;
            public int LuidHigh;
            public int Attributes;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, int desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAll, ref TokenPrivileges newState,
            int bufferLength, IntPtr previousState, IntPtr returnLength);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern int RegLoadKey(UIntPtr hKey, string subKey, string file);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern int RegUnLoadKey(UIntPtr hKey, string subKey);

        public LoadRegistryFromUser(string sid, string userName)
        {
            _sid = sid;
            _userName = userName;
        }

        /// <summary>
        /// Profilordner aus HKLM "...\ProfileList\&lt;SID&gt;", sonst der gleichnamige Ordner neben dem eigenen Profil.
        /// </summary>
        private string GetHiveFile()
        {
            // A SID with no subkey in ProfileList gives a null key, which the null-conditional
            // below turns into the fallback path.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default)
                       .OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + _sid))
            {
                var profile = key?.GetValue("ProfileImagePath") as string;
                if (string.IsNullOrEmpty(profile))
                {
                    var ownProfile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
                    profile = Path.Combine(Path.GetDirectoryName(ownProfile) ?? string.Empty, _userName ?? string.Empty);
                }
                // ProfileImagePath may contain variables such as %SystemDrive%, which have to be
                // expanded before the path is used on disk.
                profile = System.Environment.ExpandEnvironmentVariables(profile);
                // Off Windows the counterpart of NTUSER.DAT is the user's folder of Mono's file registry.
                return System.Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? Path.Combine(profile, "NTUSER.DAT")
                    : Path.Combine(profile, ".mono", "registry", "CurrentUser");
            }
        }

        private static void EnablePrivilege(IntPtr token, string privilege)
        {
            if (!LookupPrivilegeValue(null, privilege, out var luid))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            // Example: a LUID of 0x0000000100000012 gives LuidLow 0x12 and LuidHigh 1.
            var state = new TokenPrivileges { Count = 1, LuidLow = (uint)luid, LuidHigh = (int)(luid >> 32), Attributes = SePrivilegeEnabled };
            // AdjustTokenPrivileges can report success without assigning the privilege and signals
            // that only through the last error, so the last error is checked instead of the return
            // value.
            AdjustTokenPrivileges(token, false, ref state, 0, IntPtr.Zero, IntPtr.Zero);
            var error = Marshal.GetLastWin32Error();
            if (error != 0)
                throw new Win32Exception(error);
        }

        /// <summary>
        /// Löscht die Werte unter "...\Management" des Benutzers. Ohne Profil des Benutzers gibt es nichts zu löschen.
        /// </summary>
        public void DeleteRegistryKeys(string[] valueNames)
        {
            var hive = GetHiveFile();
            // Directory.Exists covers the non-Windows target, which is a folder; with neither
            // present the user has no hive and nothing is loaded.
            if (!File.Exists(hive) && !Directory.Exists(hive))
                return;
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TokenAdjustPrivileges | TokenQuery, out var token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            // RegLoadKey requires both of these privileges to be enabled in the caller's token.
            EnablePrivilege(token, "SeRestorePrivilege");
            EnablePrivilege(token, "SeBackupPrivilege");
            var result = RegLoadKey(new UIntPtr(HkeyUsers), _sid, hive);
            if (result != 0)
                throw new Win32Exception(result);
            try
            {
                // The using block ends before the finally runs, so the key handle is closed before
                // RegUnLoadKey; an open handle into the hive keeps it from being unloaded.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Default).OpenSubKey(_sid + @"\" + ManagementKey, true))
                {
                    if (key == null)
                        return;
                    // DeleteValue with false ignores names that don't exist, so the list may name
                    // values the user never had.
                    foreach (var name in valueNames)
                        key.DeleteValue(name, false);
                }
            }
            finally
            {
                // Also runs on the early return for a missing Management key, so every successful
                // load is matched by an unload.
                RegUnLoadKey(new UIntPtr(HkeyUsers), _sid);
            }
        }
    }
}
