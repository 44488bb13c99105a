using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zennelia.Common.Helper;
using Zennelia.Security;

namespace Zennelia.Common
{
    /// <summary>
    /// Alle Programme des Releases aus der FLKeys.xml, mit ihrem Lizenzstand aus der Systemlizenz.
    /// </summary>
    public class ProgramList
    {
        /// <summary>
        /// Ordner in LocalAppData, in dem die Schnittstelle der Werkzeuge ihre Dateien liest.
        /// </summary>
        internal const string ToolsIntfFolder = "5a4cf8ca-080e-48f6-b512-229638b7ce10";
        internal const string ToolsIntfFile = "ProgramList.txt";

        private static readonly object InstanceLock = new object();
        private static ProgramList _instance;

        internal ProgramList(IEnumerable<BaseProgram> programs)
        {
            Programms = new Dictionary<int, BaseProgram>();
            foreach (var program in programs)
            {
                Programms[program.Key] = program;
            }
        }

        public static ProgramList Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = Load(GetReleaseFolder(), LicenseData.Instance));
                }
            }
        }

        public Dictionary<int, BaseProgram> Programms { get; }

        /// <summary>
        /// Das Programm mit diesem Schlüssel, oder null.
        /// </summary>
        public BaseProgram this[int key] => Programms.TryGetValue(key, out var program) ? program : null;

        public bool Contains(int key)
        {
            return Programms.ContainsKey(key);
        }

        /// <summary>
        /// Das Programm mit diesem Kurznamen (z.B. "fl/3"), oder null.
        /// </summary>
        public BaseProgram FromName(string shortName)
        {
            return Programms.Values.FirstOrDefault(c => c.Name == shortName);
        }

        /// <summary>
        /// Schreibt die Programmliste für die Werkzeuge: eine Zeile je Programm
        /// "Schlüssel;Kurzname;Version;lizenziert (0/1);Programmdatei".
        /// </summary>
        public static void WriteForToolsIntf()
        {
            var folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), ToolsIntfFolder);
            Directory.CreateDirectory(folder);
            var lines = Instance.Programms.Values.Select(c => string.Join(";", c.Key, c.Name, c.Version, c.IsLicensed ? 1 : 0, c.FilePath));
            System.IO.File.WriteAllLines(Path.Combine(folder, ToolsIntfFile), lines);
        }

        /// <summary>
        /// Liest die Programme aus der FLKeys.xml des Ordners; ohne Datei ist die Liste leer.
        /// </summary>
        internal static ProgramList Load(string releaseFolder, LicenseData licenseData)
        {
            var programs = FLKeys.Read(releaseFolder)?.ToList() ?? new List<BaseProgram>();
            foreach (var program in programs)
            {
                program.IsLicensed = licenseData.ContainsLicense(program.Key);
                DcSettingsAdjustments.AdjustProgramIfRequired(program);
            }

            DcSettingsAdjustments.AdjustLicensingOfDcPrograms(programs.OfType<DCProgram>().ToList());
            return new ProgramList(programs);
        }

        /// <summary>
        /// Wie OptionList: die FLKeys.xml neben dem Programm hat Vorrang vor der des Releases.
        /// </summary>
        private static string GetReleaseFolder()
        {
            var exePath = Zennelia.Environment.ExePath;
            return !string.IsNullOrEmpty(exePath) && System.IO.File.Exists(Path.Combine(exePath, FileNames.FlKeysXml))
                   ? exePath
                   : Zennelia.Environment.ReleasePath;
        }
    }
}
