using System.Collections.Generic;
using Zennelia.Common;
using System;
using Zennelia.Webservice.Controller.ServiceReference;
using System.Linq;
using Zennelia.Security;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;
using System.Management;
using System.Drawing.Printing;


namespace Zennelia.Webservice.Controller.Helper
{
    /// <summary>
    /// Gets all data which is needed to assign a kc email
    /// </summary>
    public class CustomerData
    {
        /// <summary>
        /// Gets the customer number.
        /// </summary>
        /// <returns></returns>
        public static int GetCustomerNumber()
        {
            return LicenseData.Instance.ClientNumber;
        }

        /// <summary>
        /// Gets the client name.
        /// </summary>
        /// <returns></returns>
        public static string GetCustomerName()
        {
            return LicenseData.Instance.ClientName;
        }

        /// <summary>
        /// Returns if the logged in user is a demo user.
        /// </summary>
        /// <returns></returns>
        public static bool IsDemoUser()
        {
            return LicenseData.Instance.IsDemo;
        }

        /// <summary>
        /// Returns the file path to the Connections.xml file.
        /// </summary>
        private static string GetServerListPath()
        {
            return Path.Combine(Common.Registry.UserPathCU, "Connections.XML");
        }

        /// <summary>
        /// Gets the data administration.
        /// </summary>
        /// <returns></returns>
        public static string GetDataAdministration()
        {
            // Connections.xml takes precedence: if it exists the result is always "SQL" and
            // DBStatus is not read. Without it, DBStatus 1, 2 and 3 map to PRO, FLDB and SQL, and
            // any other value, including the default 0, gives an empty string.
            var result = "";
            if (!File.Exists(GetServerListPath()))
            {
                var dataAdministration = Common.Registry.GetSettings("DBStatus", 0);
                if (dataAdministration == 1)
                {
                    result = "PRO";
                }
                else if (dataAdministration == 2)
                {
                    result = "FLDB";
                }
                else if (dataAdministration == 3)
                {
                    result = "SQL";
                }
            }
            else
            {
                result = "SQL";
            }

            return result;
        }

        /// <summary>
        /// Gets the hardware acceleration settings from the registry.
        /// </summary>
        /// <returns></returns>
        public static string GetHwAcceleration()
        {
            // A missing setting reads as 1, and any value outside 0 to 2 also falls back to the
            // text for 1, so this never returns an empty string.
            return _hardwareAccelerationMapping.TryGetValue(Common.Registry.GetSettings("UseOpenGlHwA", 1), out var mappedValue)
                ? mappedValue :  _hardwareAccelerationMapping[1];
        }

        /// <summary>
        /// Returns a value for a given key from the Connections.xml file.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>The value saved under the given key in the xml file. If no value is found or the file does not exist, an empty string is returned.</returns>
        private static string GetServerlistItem(string key)
        {
            if (File.Exists(GetServerListPath()))
            {
                // A malformed Connections.xml throws here; nothing in this method catches it.
                var xDocument = XDocument.Load(GetServerListPath());
                // Two-step lookup: take the dbConnection GUID of the database named ZenneliaDB,
                // then take the connection whose GUID matches it. If any link in the chain is
                // missing, the null-conditional operators turn the result into an empty string.
                var dbName = xDocument.Descendants("ConnectionsAndDatabases").Descendants("database").Elements().FirstOrDefault(
                    c => c.Name == "dbName" && c.Value == "ZenneliaDB");
                var dbNameParent = dbName?.Parent;
                var connectionGuid = dbNameParent?.Element("dbConnection")?.Value;
                var dbGuid = xDocument.Descendants("ConnectionsAndDatabases").Descendants("connection").Elements().FirstOrDefault(
                    c => c.Name == "GUID" && c.Value == connectionGuid);
                var dbGuidParent = dbGuid?.Parent;
                return dbGuidParent?.Element(key)?.Value ?? "";
            }

            return "";
        }

        /// <summary>
        /// Gets the provider from the registry.
        /// </summary>
        /// <returns></returns>
        public static string GetProvider()
        {
            // The value from Connections.xml wins. The registry is read only when that value is
            // null or empty.
            var value = GetServerlistItem("provider");

            if (string.IsNullOrEmpty(value))
            {
                value = Common.Registry.GetServerValue("Provider", "").ToString();
            }

            return value;
        }

        /// <summary>
        /// Gets the server name from the registry.
        /// </summary>
        /// <returns></returns>
        public static string GetServerName()
        {
            // Same precedence as GetProvider: Connections.xml first, then the registry.
            var value = GetServerlistItem("serverName");

            if (string.IsNullOrEmpty(value))
            {
                value = Common.Registry.GetServerValue("ServerName", "").ToString();
            }

            return value;
        }

        /// <summary>
        /// Gets all licensed programms data which is needed to log a package start.
        /// </summary>
        /// <returns></returns>
        public static List<ProgramData> GetProgrammsData(List<string> entries)
        {
            var result = new List<ProgramData>();
            // The support entries come first, unsorted. Each one has ProgramKey -1, so callers can
            // tell them apart from real programs.
            result.AddRange(GetCommonSupportEntries(entries));
            // Only licensed programs are added, sorted by name.
            var programms = ProgramList.Instance.Programms.OrderBy(c => c.Value.Name);
            foreach (var program in programms)
            {
                if (program.Value.IsLicensed)
                {
                    var item = new ProgramData
                    {
                        ProgramKey = program.Key,
                        ProgramName = program.Value.Name,
                        ProgramVersion = program.Value.Version,
                    };
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the release version.
        /// </summary>
        /// <returns></returns>
        public static string GetReleaseVersion()
        {
            return Zennelia.Environment.CreateInfo.VersionWithPatch;
        }

        /// <summary>
        /// Gets the release version date.
        /// </summary>
        /// <returns></returns>
        public static string GetReleaseVersionDate()
        {
            return Zennelia.Environment.CreateInfo.ReleaseDateTime.ToShortDateString();
        }

        /// <summary>
        /// Gets the common support entries.
        /// </summary>
        /// <param name="entries">The entries.</param>
        /// <returns></returns>
        private static List<ProgramData> GetCommonSupportEntries(IEnumerable<string> entries)
        {
            var result = new List<ProgramData>();
            foreach (var entry in entries)
            {
                result.Add(new ProgramData
                {
                    ProgramKey = -1,
                    ProgramName = entry,
                    ProgramVersion  = ""
                });
            }
            return result;
        }

        /// <summary>
        /// Gets the name of the program by programkey.
        /// </summary>
        /// <param name="programkey">The programkey.</param>
        /// <returns></returns>
        public static string GetProgramNameByProgramkey(int programkey)
        {
            var programName = programkey.ToString();
            // If nothing matches, the default pair has a null Value, and the key's text is
            // returned instead. For example, key 42 gives "42".
            var program = ProgramList.Instance.Programms.SingleOrDefault(c => c.Key == programkey);
            if (program.Value != null && !string.IsNullOrEmpty(program.Value.Name))
            {
                programName = program.Value.Name;
            }

            return programName;
        }

        /// <summary>
        /// Returns an instance od <see cref="AdditionalCustomerInfo"/> with filled data.
        /// </summary>
        /// <returns></returns>
        public static AdditionalCustomerInfo GetAdditionalCustomerInfo()
        {
            return new AdditionalCustomerInfo
            {
                OperatingSystem = GetOperatingSystem(),
                Is64Bit = Is64BitOperationSystem(),
                VideoCard = GetVideoCards().Replace("|", System.Environment.NewLine),
                Antivirus = GetAntivirus(),
                Printer = GetPrinter(),
                BasePath = Zennelia.Environment.BasePath,
                UserPath = Zennelia.Environment.UserPathCU,
                TmpPath = Zennelia.Environment.TmpPath
            };
        }

        /// <summary>
        /// Gets the name of the default printer.
        /// </summary>
        /// <returns></returns>
        private static string GetPrinter()
        {
            // This text is kept only if reading the printer throws.
            var result = "Nicht gefunden";
            try
            {
                // A new PrinterSettings starts with the default printer selected.
                result = new PrinterSettings().PrinterName;
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Gets the antivirus name.
        /// </summary>
        /// <returns></returns>
        public static string GetAntivirus()
        {
            // SecurityCenter2 on the local machine is queried by its full path.
            var wmipathstr = @"\\" + System.Environment.MachineName + @"\root\SecurityCenter2";
            var result = "Nicht gefunden";

            try
            {
                using var searcher = new ManagementObjectSearcher(wmipathstr, "SELECT * FROM AntivirusProduct");
                using var instances = searcher.Get();
                // From here on, a successful query with no products returns an empty string rather
                // than "Nicht gefunden". Several products are joined with ", ", for example "A,
                // B".
                result = string.Empty;
                foreach (ManagementObject av in instances)
                {
                    if (result != string.Empty)
                        result += ", ";
                    result += av["displayName"]?.ToString();
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Gets the name of the operating system.
        /// </summary>
        /// <returns></returns>
        public static string GetOperatingSystem()
        {
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                using var instances = searcher.Get();
                foreach (var item in instances)
                {
                    if (item != null)
                    {
                        // Read once per result, before scanning the properties.
                        var releaseId = GetReleaseId();
                        foreach (var info in item.Properties)
                        {
                            if (info != null)
                            {
                                if (info.Name == "Caption")
                                {
                                    // The result is Caption, a space, then ReleaseId. When
                                    // ReleaseId is empty, the result ends with a space.
                                    return info.Value.ToString() + " " + releaseId;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Gets the release from the windows registry.
        /// </summary>
        /// <returns></returns>
        private static string GetReleaseId()
        {
            try
            {
                // Registry.GetValue returns null when the key itself is missing, so ToString
                // throws and the catch below returns "". A missing value with the key present
                // yields the "" default.
                return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "").ToString();
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Determines if the operation system is 64bit
        /// </summary>
        /// <returns></returns>
        public static bool Is64BitOperationSystem()
        {
            return System.Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Gets the name of the video cards.
        /// </summary>
        /// <returns></returns>
        public static string GetVideoCards()
        {
            var result = new List<string>();
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
                using var instances = searcher.Get();
                var name = "";
                var version = "";
                // Each card adds "Description (DriverVersion)". If an exception occurs partway,
                // the cards collected so far are still returned.
                foreach (var item in instances)
                {
                    if (item != null)
                    {
                        foreach (var info in item.Properties)
                        {
                            if (GetValueFromProperty(info, "DriverVersion", out var mValue))
                            {
                                version = mValue;
                            }

                            if (GetValueFromProperty(info, "Description", out mValue))
                            {
                                name = mValue;
                            }
                        }

                        result.Add($"{name} ({version})");
                    }
                }
            }
            catch (Exception)
            {
            }

            // Cards are joined with "|". An empty string means no card was found or the query
            // failed.
            return string.Join("|", result);
        }

        private static readonly Dictionary<int, string> _hardwareAccelerationMapping = new Dictionary<int, string>
        {
            { 1, "Aktiviert" },
            { 2, "Aktiviert(OpenGL 3.3)" },
            { 0, "Deaktiviert" }
        };

        /// <summary>
        /// Gets the value from property.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private static bool GetValueFromProperty(PropertyData property, string name, out string value)
        {
            value = "";
            // A property with a null value never matches, and value stays "".
            if (property == null || property.Value == null) return false;
            if (property.Name == name)
            {
                value = property.Value.ToString();
                return true;
            }
            return false;
        }
    }
}
