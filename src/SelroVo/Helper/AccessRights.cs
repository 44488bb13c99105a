using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using SelroVo.IO;

namespace SelroVo.Helper
{
    /// <summary>
    /// Gibt der Gruppe "Benutzer" Vollzugriff auf Dateien und Ordner der Installation, damit Benutzer ohne
    /// Administratorrechte Cache, Lizenz und Release verwenden können.
    /// </summary>
    public static class AccessRights
    {
        private static readonly SecurityIdentifier Users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);

        public static void Apply(string file)
        {
            Apply(file, null, false);
        }

        /// <summary>
        /// Setzt die Rechte auf die Datei und/oder den Ordner; inherit vererbt sie im Ordner an Unterordner und Dateien.
        /// </summary>
        public static void Apply(string file, string folder, bool inherit)
        {
            try
            {
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    var security = File.GetAccessControl(file);
                    security.AddAccessRule(new FileSystemAccessRule(Users, FileSystemRights.FullControl, AccessControlType.Allow));
                    File.SetAccessControl(file, security);
                }
                if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                {
                    var security = Directory.GetAccessControl(folder);
                    var inheritance = inherit ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None;
                    security.AddAccessRule(new FileSystemAccessRule(Users, FileSystemRights.FullControl, inheritance, PropagationFlags.None, AccessControlType.Allow));
                    Directory.SetAccessControl(folder, security);
                }
            }
            catch (Exception ex)
            {
                Logging.Default.Warning($"AccessRights {file ?? folder}: {ex.Message}");
            }
        }

        /// <summary>
        /// Systemlizenz, ihr Ordner und der Zennelia-Cache.
        /// </summary>
        public static void ApplyToAllZenneliaFiles()
        {
            Apply(LicenseFunctions.SystemLicenseFilename(), LicenseFunctions.GetZenneliaLicencePath(), true);
            Apply(null, Directories.GetZenneliaCachePath(), true);
        }

        /// <summary>
        /// Ordner mit vererbten Rechten; die vorhandenen Unterordner und Dateien erben sie.
        /// </summary>
        public static void ApplyToAllFoldersAndFiles(string folder)
        {
            Apply(null, folder, true);
        }
    }
}
