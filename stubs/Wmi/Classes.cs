// Stand-in for the WMI classes the code queries (System.Management is not in Mono): each class is answered from
// this machine's data (/etc/passwd, /proc/cpuinfo, /proc/meminfo, /etc/os-release, /proc/self/mountinfo, /sys),
// with the properties the code and the licence dongle lookup read.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.Management
{
    internal class WmiClass
    {
        private readonly Func<IEnumerable<(string Device, object[] Values)>> _rows;

        internal WmiClass(string ns, string name, string properties, Func<IEnumerable<(string, object[])>> rows)
        {
            Namespace = ns;
            Name = name;
            Properties = properties.Split(',');
            _rows = rows;
        }

        internal string Namespace { get; }
        internal string Name { get; }
        internal string[] Properties { get; }

        internal bool Has(string property)
        {
            return Properties.Contains(property, StringComparer.OrdinalIgnoreCase);
        }

        internal IEnumerable<ManagementObject> Instances()
        {
            return _rows().Select(r => new ManagementObject(Name, Properties, r.Values) { Device = r.Device });
        }
    }

    internal static class Classes
    {
        private const string Cimv2 = @"root\cimv2";

        /// <summary>
        /// Only these eight classes are served, each with only the listed properties. Find gives
        /// null for any other class in a known namespace, where WMI rejects an unknown class as
        /// invalid.
        /// </summary>
        private static readonly WmiClass[] All =
        {
            new WmiClass(Cimv2, "Win32_UserAccount", "Caption,Domain,FullName,LocalAccount,Name,SID", Users),
            new WmiClass(Cimv2, "Win32_Processor",
                "DeviceID,Manufacturer,MaxClockSpeed,Name,NumberOfCores,NumberOfLogicalProcessors", Processors),
            new WmiClass(Cimv2, "Win32_OperatingSystem",
                "Caption,CSName,FreePhysicalMemory,OSArchitecture,TotalVisibleMemorySize,Version", OperatingSystem),
            new WmiClass(Cimv2, "Win32_VideoController", "Description,DriverVersion,Name,PNPDeviceID", VideoCards),
            new WmiClass(Cimv2, "Win32_LogicalDisk",
                "DeviceID,DriveType,FileSystem,FreeSpace,Name,ProviderName,Size,VolumeName,VolumeSerialNumber",
                LogicalDisks),
            new WmiClass(Cimv2, "Win32_DiskDrive",
                "DeviceID,Index,InterfaceType,MediaType,Model,PNPDeviceID,SerialNumber,Size", DiskDrives),
            new WmiClass(Cimv2, "Win32_DiskPartition", "DeviceID,DiskIndex,Index,Size", Partitions),
            new WmiClass(@"root\securitycenter2", "AntivirusProduct", "displayName,pathToSignedProductExe", Antivirus)
        };

        internal static WmiClass Find(string ns, string name)
        {
            // Namespaces are compared case-sensitively here, so root\CIMV2 throws, though WMI
            // accepts namespace names in any case.
            if (All.All(c => c.Namespace != ns)) throw new ManagementException("Invalid namespace ");
            return All.FirstOrDefault(c => c.Namespace == ns && c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Only these two association classes exist, so an associators query through any other
        /// association yields nothing, while WMI defines many more.
        /// </summary>
        private static readonly (string Assoc, string A, string B, Func<ManagementObject, ManagementObject, bool> Related)[]
            Links =
            {
                ("Win32_DiskDriveToDiskPartition", "Win32_DiskDrive", "Win32_DiskPartition",
                    (d, p) => Equals(d["Index"], p["DiskIndex"])),
                ("Win32_LogicalDiskToPartition", "Win32_DiskPartition", "Win32_LogicalDisk", (p, l) => p.Device == l.Device)
            };

        internal static IEnumerable<ManagementObject> Associators(string ns, ManagementObject origin, string assoc,
            string result)
        {
            foreach (var link in Links.Where(l => assoc == null || assoc.Equals(l.Assoc, StringComparison.OrdinalIgnoreCase)))
            {
                var other = origin.ClassName == link.A ? link.B : origin.ClassName == link.B ? link.A : null;
                if (other == null || (result != null && !result.Equals(other, StringComparison.OrdinalIgnoreCase))) continue;
                foreach (var o in Find(ns, other).Instances())
                    if (origin.ClassName == link.A ? link.Related(origin, o) : link.Related(o, origin))
                        yield return o;
            }
        }

        private static IEnumerable<(string, object[])> Users()
        {
            // Unix accounts carry the SIDs S-1-22-1-<uid> ("Unix User" authority)
            foreach (var f in Lines("/etc/passwd").Select(l => l.Split(':')).Where(f => f.Length >= 7))
                yield return (null, new object[]
                {
                    Environment.MachineName + "\\" + f[0], Environment.MachineName, f[4].Split(',')[0], true, f[0],
                    "S-1-22-1-" + f[2]
                });
        }

        private static IEnumerable<(string, object[])> Processors()
        {
            var blocks = (Read("/proc/cpuinfo") ?? "").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => Lines(b, ':')).Where(b => b.ContainsKey("processor")).ToList();
            var packages = blocks.GroupBy(b => b.TryGetValue("physical id", out var id) ? id : "0").ToList();
            for (var i = 0; i < packages.Count; i++)
            {
                var cpu = packages[i].First();
                string Get(string key) => cpu.TryGetValue(key, out var v) ? v : "";
                var name = Get("model name");
                if (name == "") // ARM: no model name, Windows shows the architecture, part and revision
                    name = $"ARMv{Get("CPU architecture")} Family {Get("CPU architecture")} Model " +
                           $"{Get("CPU part").Replace("0x", "").ToUpperInvariant()} Revision {Get("CPU revision")}";
                var maxKHz = Read($"/sys/devices/system/cpu/cpu{Get("processor")}/cpufreq/cpuinfo_max_freq");
                var mhz = maxKHz != null ? uint.Parse(maxKHz) / 1000 : (uint)double.Parse(
                    Get("cpu MHz") == "" ? "0" : Get("cpu MHz"), Globalization.CultureInfo.InvariantCulture);
                var cores = Get("cpu cores");
                yield return (null, new object[]
                {
                    "CPU" + i, Get("vendor_id") != "" ? Get("vendor_id") : Get("CPU implementer"), mhz, name,
                    cores != "" ? uint.Parse(cores) : (uint)packages[i].Count(), (uint)packages[i].Count()
                });
            }
        }

        private static IEnumerable<(string, object[])> OperatingSystem()
        {
            var release = Lines(string.Join("\n", Lines("/etc/os-release")), '=');
            var memory = Lines(Read("/proc/meminfo") ?? "", ':');
            ulong Kb(string key) => memory.TryGetValue(key, out var v) ? ulong.Parse(v.Split(' ')[0]) : 0;
            var caption = release.TryGetValue("PRETTY_NAME", out var pretty) ? pretty : release["NAME"];
            // Version here is the kernel release string, where WMI gives a Windows version number.
            yield return (null, new object[]
            {
                caption.Trim('"'), Environment.MachineName, Kb("MemAvailable"),
                Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit", Kb("MemTotal"),
                Read("/proc/sys/kernel/osrelease")
            });
        }

        private static IEnumerable<(string, object[])> VideoCards()
        {
            // PCI display controllers (class 0x03xxxx), named by their PCI ids as Windows names unknown devices
            foreach (var dir in Dirs("/sys/bus/pci/devices").Where(d => Read(d + "/class")?.StartsWith("0x03") == true))
            {
                var name = $@"PCI\VEN_{Read(dir + "/vendor").Substring(2)}&DEV_{Read(dir + "/device").Substring(2)}"
                    .ToUpperInvariant();
                var driver = RealPath(dir + "/driver");
                var version = driver == null ? "" : Read($"/sys/module/{Path.GetFileName(driver)}/version") ??
                                                    Read("/proc/sys/kernel/osrelease");
                yield return (null, new object[] { name, version, name, name });
            }
        }

        private static IEnumerable<(string, object[])> LogicalDisks()
        {
            var network = new[] { "nfs", "nfs4", "cifs", "smb3", "smbfs", "fuse.sshfs" };
            var mounts = new Dictionary<string, string[]>();
            foreach (var line in Lines("/proc/self/mountinfo"))
            {
                var f = line.Split(' ');
                var tail = Array.IndexOf(f, "-");
                var mountPoint = Unescape(f[4]);
                if (mountPoint == "/" || f[tail + 2].StartsWith("/dev/") || network.Contains(f[tail + 1]))
                    mounts[mountPoint] = new[] { f[2], f[tail + 1], Unescape(f[tail + 2]) };
            }

            foreach (var m in mounts)
            {
                var block = Read($"/sys/dev/block/{m.Value[0]}/uevent")?.Split('\n')
                    .FirstOrDefault(l => l.StartsWith("DEVNAME="))?.Substring(8);
                var isNetwork = network.Contains(m.Value[1]);
                var blockPath = block == null ? null : RealPath("/sys/class/block/" + block);
                var diskPath = blockPath != null && File.Exists(blockPath + "/partition")
                    ? Path.GetDirectoryName(blockPath)
                    : blockPath;
                uint type = isNetwork ? 4u : m.Value[1] == "iso9660" || m.Value[1] == "udf" ? 5u :
                    diskPath != null && (diskPath.Contains("/usb") || Read(diskPath + "/removable") == "1") ? 2u : 3u;
                var uuid = DiskLinks("by-uuid", block);
                var numbers = m.Value[0].Split(':').Select(int.Parse).ToArray();
                // Windows shows the volume serial as 8 hex digits: FAT's serial, NTFS's lower half
                var serial = uuid == null ? $"{numbers[0]:X4}{numbers[1]:X4}"
                    : uuid.Replace("-", "").ToUpperInvariant() is var u && u.Length == 16 ? u.Substring(8) : u.Substring(0, 8);
                ulong size = 0, free = 0;
                try
                {
                    var info = new DriveInfo(m.Key);
                    (size, free) = ((ulong)info.TotalSize, (ulong)info.AvailableFreeSpace);
                }
                catch (Exception)
                {
                    // not readable: sizes stay 0
                }

                yield return (block, new object[]
                {
                    m.Key, type, m.Value[1].ToUpperInvariant(), free, m.Key, isNetwork ? m.Value[2] : null, size,
                    DiskLinks("by-label", block) ?? "", serial
                });
            }
        }

        private static IEnumerable<(string, object[])> DiskDrives()
        {
            var disks = Disks();
            for (var i = 0; i < disks.Count; i++)
            {
                var dev = "/sys/block/" + disks[i];
                var path = RealPath(dev) ?? dev;
                string Info(string f) => (Read(dev + "/device/" + f) ?? "").Trim();
                var model = (Info("vendor") + " " + Info("model")).Trim();
                var usb = path.Contains("/usb");
                var serial = Read(dev + "/serial") ?? Info("serial");
                if (usb)
                {
                    // the USB device's own serial, found on the way up from the block device
                    for (var up = path; up.Length > 1; up = Path.GetDirectoryName(up))
                        if (File.Exists(up + "/idVendor"))
                        {
                            serial = Read(up + "/serial") ?? "";
                            break;
                        }
                }

                string Pnp(string s) => s.Replace(' ', '_').ToUpperInvariant();
                // Size here is the full sector count times 512. WMI derives Win32_DiskDrive.Size
                // from the reported disk geometry, which usually comes out a little smaller.
                yield return (disks[i], new object[]
                {
                    @"\\.\PHYSICALDRIVE" + i, (uint)i, usb ? "USB" : disks[i].StartsWith("hd") ? "IDE" : "SCSI",
                    Read(dev + "/removable") == "1" || usb ? "Removable Media" : "Fixed hard disk media", model,
                    $@"{(usb ? "USBSTOR" : "SCSI")}\DISK&VEN_{Pnp(Info("vendor"))}&PROD_{Pnp(Info("model"))}\{(usb ? serial + "&0" : i.ToString())}",
                    serial, ulong.Parse(Read(dev + "/size") ?? "0") * 512
                });
            }
        }

        private static IEnumerable<(string, object[])> Partitions()
        {
            var disks = Disks();
            for (var i = 0; i < disks.Count; i++)
            {
                var dev = "/sys/block/" + disks[i];
                var parts = Dirs(dev).Where(d => File.Exists(d + "/partition"))
                    .OrderBy(d => int.Parse(Read(d + "/partition"))).ToList();
                if (parts.Count == 0) parts.Add(dev); // a file system on the whole disk counts as one partition
                for (var j = 0; j < parts.Count; j++)
                    yield return (Path.GetFileName(parts[j]), new object[]
                    {
                        $"Disk #{i}, Partition #{j}", (uint)i, (uint)j, ulong.Parse(Read(parts[j] + "/size") ?? "0") * 512
                    });
            }
        }

        private static IEnumerable<(string, object[])> Antivirus()
        {
            // the virus scanners installed on PATH
            var path = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':');
            foreach (var s in new[] { ("clamscan", "ClamAV"), ("savscan", "Sophos Anti-Virus"), ("mdatp", "Microsoft Defender") })
            {
                var exe = path.Select(p => Path.Combine(p, s.Item1)).FirstOrDefault(File.Exists);
                if (exe != null) yield return (null, new object[] { s.Item2, exe });
            }
        }

        private static List<string> Disks() => Dirs("/sys/block").Select(Path.GetFileName)
            .Where(n => new[] { "sd", "vd", "hd", "xvd", "nvme", "mmcblk" }.Any(n.StartsWith)).OrderBy(n => n).ToList();

        private static string DiskLinks(string kind, string block)
        {
            if (block == null || !Directory.Exists("/dev/disk/" + kind)) return null;
            var link = Directory.GetFileSystemEntries("/dev/disk/" + kind)
                .FirstOrDefault(l => RealPath(l) == "/dev/" + block);
            return link == null ? null : Unescape(Path.GetFileName(link));
        }

        private static string Unescape(string s)
        {
            // mountinfo escapes blanks as \040, udev links as \x20
            return Text.RegularExpressions.Regex.Replace(s, @"\\(x[0-9a-fA-F]{2}|[0-7]{3})", m =>
                ((char)Convert.ToInt32(m.Value.Substring(m.Value[1] == 'x' ? 2 : 1), m.Value[1] == 'x' ? 16 : 8))
                .ToString());
        }

        private static string Read(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static IEnumerable<string> Lines(string path) => (Read(path) ?? "").Split('\n').Where(l => l.Length > 0);

        private static Dictionary<string, string> Lines(string text, char separator)
        {
            var result = new Dictionary<string, string>();
            foreach (var line in text.Split('\n').Where(l => l.IndexOf(separator) > 0))
                result[line.Substring(0, line.IndexOf(separator)).Trim()] = line.Substring(line.IndexOf(separator) + 1).Trim();
            return result;
        }

        private static string[] Dirs(string path) => Directory.Exists(path) ? Directory.GetDirectories(path) : new string[0];

        private static string RealPath(string path)
        {
            var p = realpath(path, IntPtr.Zero);
            if (p == IntPtr.Zero) return null;
            var result = Marshal.PtrToStringAnsi(p);
            free(p);
            return result;
        }

        [DllImport("libc")]
        private static extern IntPtr realpath(string path, IntPtr resolved);

        [DllImport("libc")]
        private static extern void free(IntPtr p);
    }
}
