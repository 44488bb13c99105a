/*
 * Maps the drive letters of USB disks to those disks' serial numbers through WMI.
 * GetConnectedDevices walks each USB Win32_DiskDrive to its partitions and then to their logical
 * disks, using ASSOCIATORS OF queries. It builds a USBDevice for each lettered disk, and that
 * device hashes the serial into an identifier. FindDriveLetter reruns the full scan on every call
 * and picks the entry whose letter matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Zennelia.Licensing.Licence.Helper
{
    /// <summary>
    /// Angeschlossene USB-Datenträger (Dongles) über WMI: USB-Laufwerke, ihre Partitionen und Laufwerksbuchstaben.
    /// </summary>
    internal static class USB
    {
        internal class USBDevice
        {
            internal USBDevice(string driveLetter, string serialNumber)
            {
                DriveLetter = driveLetter;
                SerialNumber = serialNumber;
                using (var md5 = MD5.Create())
                {
                    // The hash is MD5 over the UTF-8 serial, written as 32 uppercase hex digits
                    // without dashes. A null serial is hashed as an empty string, so all disks
                    // without a serial share one identifier.
                    HashIdentifier = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(serialNumber ?? ""))).Replace("-", "");
                }
            }

            /// <summary>
            /// z.B. "E:"
            /// </summary>
            internal string DriveLetter { get; }

            internal string SerialNumber { get; }

            internal string HashIdentifier { get; }
        }

        internal static Dictionary<char, USBDevice> GetConnectedDevices()
        {
            var devices = new Dictionary<char, USBDevice>();
            using (var drives = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE InterfaceType='USB'"))
            {
                foreach (var drive in drives.Get())
                {
                    // Trimmed so that surrounding spaces do not change the hash; a missing serial
                    // stays null.
                    string serial = Convert.ToString(drive["SerialNumber"])?.Trim();
                    foreach (var partition in Associators("Win32_DiskDrive", drive["DeviceID"], "Win32_DiskDriveToDiskPartition"))
                    {
                        foreach (var disk in Associators("Win32_DiskPartition", partition["DeviceID"], "Win32_LogicalDiskToPartition"))
                        {
                            string name = Convert.ToString(disk["Name"]);
                            // nur Laufwerksbuchstaben ("E:"); ein Einhängepunkt ist keiner
                            if (name != null && name.Length == 2 && name[1] == ':' && char.IsLetter(name[0]) && !devices.ContainsKey(name[0]))
                            {
                                devices.Add(name[0], new USBDevice(name, serial));
                            }
                        }
                    }
                }
            }

            return devices;
        }

        /// <summary>
        /// Gerät zum Laufwerk "E:", null wenn keines angeschlossen ist.
        /// </summary>
        internal static USBDevice FindDriveLetter(string driveLetter)
        {
            // Compared ordinally and ignoring case, so "e:" finds "E:".
            return GetConnectedDevices().Values.FirstOrDefault(c => string.Equals(c.DriveLetter, driveLetter, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<ManagementBaseObject> Associators(string wmiClass, object deviceId, string assocClass)
        {
            // Backslashes in the DeviceID are doubled because WQL string literals treat them as
            // escapes, e.g. \\.\PHYSICALDRIVE1 becomes \\\\.\\PHYSICALDRIVE1.
            string query = $"ASSOCIATORS OF {{{wmiClass}.DeviceID='{Convert.ToString(deviceId)?.Replace(@"\", @"\\")}'}} WHERE AssocClass = {assocClass}";
            using (var searcher = new ManagementObjectSearcher(query))
            {
                // ToList reads the results before the searcher is disposed; a lazy sequence would
                // be enumerated only after disposal.
                return searcher.Get().Cast<ManagementBaseObject>().ToList();
            }
        }
    }
}
