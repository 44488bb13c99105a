/*
 * Records CRC32 values of archive entries in list files below the cache and checks unpacked or
 * installed files against such lists. The release list, the patch lists and individually installed
 * files are merged into one installation list, and the active release folder is checked against
 * it. All CRCs are compared as eight-digit uppercase hex strings. Names use "/" as separator so
 * archive names and list keys match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using SelroVo.IO;

namespace SelroVo.Integrity
{
    public enum ValidityResult
    {
        Valid,
        Invalid,
        NotChecked
    }

    public class Result
    {
        /// <summary>
        /// NotChecked until Check runs. TryCheckValidityForActiveRelease also returns NotChecked
        /// when no list exists.
        /// </summary>
        public ValidityResult ValidityResult { get; set; } = ValidityResult.NotChecked;

        /// <summary>
        /// Relative Dateinamen, die fehlen oder deren CRC nicht stimmt.
        /// </summary>
        public List<string> InvalidityResults { get; } = new List<string>();
    }

    /// <summary>
    /// CRC-Listen einer Release im Cache, Ordner ".crcs\&lt;Release&gt;": je Archiv "&lt;Archiv&gt;.crc"
    /// (Zeilen "relativer Name;CRC32"), dazu die gültige Liste der Installation.
    /// </summary>
    public class Checker
    {
        private readonly string _releaseName;
        private readonly bool _ignoreMissingFiles;
        private readonly bool _stopAtFirstError;

        public Checker(string releaseName) : this(releaseName, false, false)
        {
        }

        public Checker(string releaseName, bool ignoreMissingFiles, bool stopAtFirstError)
        {
            _releaseName = releaseName;
            _ignoreMissingFiles = ignoreMissingFiles;
            _stopAtFirstError = stopAtFirstError;
        }

        /// <summary>
        /// Schreibt die CRC-Werte der Dateien eines Archivs (Release oder Patch) in seine Liste.
        /// </summary>
        public void WriteCrcValuesByFile(string zipFileName)
        {
            // Keys use "/" and values are uppercase eight-digit hex, the same form Crc32 produces,
            // so later string comparisons line up.
            var values = new Dictionary<string, string>();
            using (var zip = new ZipFile(zipFileName))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (entry.IsFile)
                        values[CrcReaderWriter.Normalize(entry.Name)] = entry.Crc.ToString("X8");
                }
            }
            var reader = new CrcReaderWriter(_releaseName);
            // The list is named after the archive without extension, so "Patch3.zip" writes
            // "Patch3.crc" into the release folder below ".crcs".
            CrcReaderWriter.Write(reader.GetListFile(Path.GetFileNameWithoutExtension(zipFileName)), values);
        }

        /// <summary>
        /// Vergleicht die entpackten Dateien mit den CRC-Werten im Archiv.
        /// </summary>
        public Result CheckZipValid(string zipFileName, string unpackedFolder)
        {
            var expected = new Dictionary<string, string>();
            using (var zip = new ZipFile(zipFileName))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (entry.IsFile)
                        expected[CrcReaderWriter.Normalize(entry.Name)] = entry.Crc.ToString("X8");
                }
            }
            return Check(expected, unpackedFolder);
        }

        /// <summary>
        /// Prüft den Ordner der aktiven Release gegen ihre gültige Liste; false, wenn es keine Liste gibt.
        /// </summary>
        public bool TryCheckValidityForActiveRelease(out Result result)
        {
            result = new Result();
            var values = new CrcReaderWriter(_releaseName).ReadInstallationList();
            var folder = Directories.GetInstalledReleaseFolder();
            // Reports false and a NotChecked result when there is no merged list or no installed
            // release folder.
            if (values.Count == 0 || string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return false;
            result = Check(values, folder);
            return true;
        }

        private Result Check(Dictionary<string, string> expected, string folder)
        {
            var result = new Result { ValidityResult = ValidityResult.Valid };
            foreach (var item in expected)
            {
                // Turns list keys that use "/" back into local paths below the checked folder.
                var file = Path.Combine(folder, item.Key.Replace('/', Path.DirectorySeparatorChar));
                if (!File.Exists(file))
                {
                    // A missing file counts as invalid unless missing files are to be ignored,
                    // because control then falls through to the marking below.
                    if (_ignoreMissingFiles)
                        continue;
                }
                else if (Cryptography.Crc32.TryGetCrc32ForFile(file, out var crc) && crc == item.Value)
                {
                    continue;
                }
                result.ValidityResult = ValidityResult.Invalid;
                result.InvalidityResults.Add(item.Key);
                // In stop mode the result holds exactly one name.
                if (_stopAtFirstError)
                    break;
            }
            return result;
        }

        public string GetInvalidIntegrityCheckMessage(List<string> invalidityResults)
        {
            // Shows the full count but at most 50 names, so a very long list cannot bloat the
            // message.
            return $"Integritätsprüfung der Release {_releaseName}: {invalidityResults.Count} Datei(en) fehlen oder sind verändert:"
                   + System.Environment.NewLine + string.Join(System.Environment.NewLine, invalidityResults.Take(50));
        }
    }

    public class CrcReaderWriter
    {
        private const string InstallationList = "installation.crc";
        private const string FilesList = "files.crc";
        private readonly string _releaseName;

        public CrcReaderWriter(string releaseName)
        {
            _releaseName = releaseName;
        }

        internal static string Normalize(string name) => name.Replace('\\', '/');

        internal string GetListFile(string name)
        {
            // For release "R12" and name "Patch1", this gives "<cache>\.crcs\R12\Patch1.crc". A
            // null release name leaves out that folder level.
            return Path.Combine(Directories.GetZenneliaCachePath(), ".crcs", _releaseName ?? string.Empty, name + ".crc");
        }

        internal static Dictionary<string, string> Read(string file)
        {
            // Keys compare ignoring case, so names that differ only in case collapse into one
            // entry when read.
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (!File.Exists(file))
                return values;
            foreach (var line in File.ReadAllLines(file))
            {
                // Splits at the last ";" so names containing ";" stay whole. Lines without a
                // separator, or with an empty name, are skipped.
                var index = line.LastIndexOf(';');
                if (index > 0)
                    values[line.Substring(0, index)] = line.Substring(index + 1);
            }
            return values;
        }

        internal static void Write(string file, Dictionary<string, string> values)
        {
            // Creates the list folder when needed, so writing works before any list exists.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, values.Select(v => v.Key + ";" + v.Value));
        }

        internal Dictionary<string, string> ReadInstallationList()
        {
            // The installation list sits in the same release folder as the release's own list.
            return Read(Path.Combine(Path.GetDirectoryName(GetListFile(_releaseName)), InstallationList));
        }

        /// <summary>
        /// Gültige Liste = Liste des Releasearchivs, überschrieben von den Patchlisten in Reihenfolge der
        /// Patchnummer und von einzeln installierten Dateien.
        /// </summary>
        public void MergeCrcPatches()
        {
            // The release's own list, named after the release, is the base. Entries added later
            // override entries with the same name.
            var folder = Path.GetDirectoryName(GetListFile(_releaseName));
            var merged = Read(GetListFile(_releaseName));
            if (Directory.Exists(folder))
            {
                // Patch lists are applied in order of their file names, so a later name overrides
                // an earlier one.
                foreach (var patchList in Directory.GetFiles(folder, "Patch*.crc").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
                {
                    // Entries whose file name starts with "_" are not taken over from patch lists.
                    foreach (var item in Read(patchList).Where(i => !Path.GetFileName(i.Key).StartsWith("_")))
                        merged[item.Key] = item.Value;
                }
            }
            // Individually installed files come last, so their CRCs override both release and
            // patch values.
            foreach (var item in Read(Path.Combine(folder, FilesList)))
                merged[item.Key] = item.Value;
            Write(Path.Combine(folder, InstallationList), merged);
        }

        /// <summary>
        /// Nimmt einzeln installierte Dateien (Name relativ zur Release → CRC) in die gültige Liste auf.
        /// </summary>
        public void MergeFiles(Dictionary<string, string> files)
        {
            // The file list lives beside the release list and builds up over several calls, since
            // new entries are added to the ones stored.
            var filesList = Path.Combine(Path.GetDirectoryName(GetListFile(_releaseName)), FilesList);
            var values = Read(filesList);
            foreach (var item in files)
                values[Normalize(item.Key)] = item.Value;
            Write(filesList, values);
            // Rebuilds the installation list at once, so a following integrity check already sees
            // the new files.
            MergeCrcPatches();
        }
    }
}

namespace SelroVo.Integrity.Cryptography
{
    public static class Crc32
    {
        public static bool TryGetCrc32ForFile(string fileName, out string crc)
        {
            crc = null;
            try
            {
                var checksum = new ICSharpCode.SharpZipLib.Checksum.Crc32();
                using (var stream = File.OpenRead(fileName))
                {
                    // Reads the file in 80 KB blocks, so large files are never loaded whole.
                    var buffer = new byte[81920];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        checksum.Update(new ArraySegment<byte>(buffer, 0, read));
                }
                // Same "X8" format as the archive CRCs, so both compare as plain strings.
                crc = checksum.Value.ToString("X8");
                return true;
            }
            catch (Exception)
            {
                // Any error, such as a locked or unreadable file, yields false and a null crc
                // instead of an exception.
                return false;
            }
        }
    }
}
