using System;
using System.Management;
using Zennelia.Common;

namespace Zennelia.FileSystem
{
    /// <summary>
    /// Represents a drive.
    /// </summary>
    public class Drive
    {
        /// <summary>
        /// The get drive object
        /// </summary>
        private static readonly object GetDriveLock = new object();

        /// <summary>
        ///     This method gets a volume serial number for a drive
        /// </summary>
        /// <param name="drive">name of the drive for which to find the serial number</param>
        /// <returns>string representing the serial number or null on failure</returns>
        public static string GetSerialNumber(string drive)
        {
            string driveSerialNumber = null;

            try
            {
                // The drive name is passed without a trailing backslash and escaped, because it is
                // placed inside a quoted WQL literal.
                var disk = "Select * from Win32_Logicaldisk where Name='" + EscapeWql(Facilities.RemoveBackslash(drive)) +
                           "'";
                // If several disks match, the last one wins; if none match, the result stays null.
                using (var diskManagement = new ManagementObjectSearcher(disk))
                using (var managementObjectCollection = diskManagement.Get())
                    foreach (var moDisk in managementObjectCollection) driveSerialNumber = moDisk["VolumeSerialNumber"].ToString();
            }
            catch (Exception)
            {
                driveSerialNumber = null;
            }

            return driveSerialNumber;
        }

        /// <summary>
        ///     This method gets the name of the drive with the given volume serial number
        /// </summary>
        /// <param name="serialNumber">Volume serial number of the drive</param>
        /// <returns>Name of the drive with a trailing backslash or null on failure</returns>
        public static string GetDrive(string serialNumber)
        {
            string driveName = null;

            // Lookups by serial number are serialized across threads by a shared lock.
            lock (GetDriveLock)
            {
                try
                {
                    var disk = "Select * from Win32_Logicaldisk where VolumeSerialNumber='" + EscapeWql(serialNumber) +
                               "'";
                    using (var diskManagement = new ManagementObjectSearcher(disk))
                    {
                        using (var managementObjectCollection = diskManagement.Get())
                        {
                            // A trailing backslash is appended, so a disk named C: comes back as
                            // C:\.
                            foreach (var o in managementObjectCollection) driveName = o[@"Name"]?.ToString() + @"\";
                        }
                    }
                }
                catch (Exception)
                {
                    driveName = null;
                }
            }

            return driveName;
        }

        /// <summary>
        /// Escapes a value for use inside a quoted WQL string literal
        /// </summary>
        /// <param name="value">Value to escape</param>
        private static string EscapeWql(string value)
        {
            // Backslashes are doubled before quotes are escaped, so the escape characters added
            // for quotes are not doubled again.
            return value?.Replace(@"\", @"\\").Replace("'", @"\'");
        }
    }
}
