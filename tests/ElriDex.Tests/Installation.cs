/*
 * Builds a throwaway installation environment under a new temporary folder and drives the
 * installer process in it. The constructor copies the repository's bin folder, creates the source,
 * home and registry folders and stores Cache as the cache path in the registry. The Write helpers
 * then fill the source folder, and Run starts the executable with HOME, the Mono registry, temp
 * files and the command log all pointed into that folder. GetRegistry and SetRegistry read and
 * edit the same values.xml files the process uses, and Dispose restores the machine-wide licence
 * file and removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace ElriDex.Tests
{
    /// <summary>
    /// One administrator's run of ElriDex: a copy of bin/ with its Installation.ini, an installation source made here,
    /// and an own HOME, Mono registry, temp folder and Zennelia cache. The stand-ins of stubs/bin log the installers.
    /// </summary>
    internal sealed class Installation : IDisposable
    {
        /// <summary>
        /// Release label used for the archive names, the patch folder and the release folder under
        /// To.
        /// </summary>
        public const string Release = "R-2024-2";
        /// <summary>
        /// Lies outside Root, so it is shared by every test and must be saved and restored around
        /// each Installation.
        /// </summary>
        public static readonly string SystemLicence = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "5a4cf8ca-080e-48f6-b512-229638b7ce10", "91fe3558-e1d4-43cf-b49c-1d04c626f4ac");

        /// <summary>
        /// To and Work are not created here; they are left for the installer. Cache is created only
        /// by tests that put files there before the run.
        /// </summary>
        public readonly string Root, Exe, From, To, Work, Cache, Home, Registry, StubLog;
        /// <summary>
        /// Null when no system licence existed before the test; Dispose then deletes whatever the
        /// run wrote.
        /// </summary>
        private readonly byte[] _systemLicence;

        public Installation()
        {
            // A new GUID per instance keeps each test's files apart.
            Root = Path.Combine(Path.GetTempPath(), "elridex-" + Guid.NewGuid().ToString("N"));
            Exe = Dir("exe");
            From = Dir("in");
            To = Path.Combine(Root, "inst");
            Work = Path.Combine(Root, "work");
            Cache = Path.Combine(Root, "cache");
            Home = Dir("home");
            Registry = Dir("registry");
            StubLog = Path.Combine(Root, "installers.log");
            // Only the top-level files of bin are copied, not its subfolders.
            foreach (var file in Directory.GetFiles(Path.Combine(RepoRoot, "bin")))
                File.Copy(file, Path.Combine(Exe, Path.GetFileName(file)));
            // The installer reads its cache folder from this value, so every run uses this
            // instance's Cache.
            SetRegistry("LocalMachine", @"Software\Valsatec + Beldevan GmbH\Globals\Directories", "ZenneliaCache", Cache);
            // The system licence of the machine (CommonApplicationData is fixed under Mono) is put back afterwards.
            _systemLicence = File.Exists(SystemLicence) ? File.ReadAllBytes(SystemLicence) : null;
            if (_systemLicence != null)
                File.Delete(SystemLicence);
        }

        public static string RepoRoot
        {
            get
            {
                var dir = AppContext.BaseDirectory;
                // Walks up from the test output folder until the folder holding
                // Directory.Build.props is found; TrimEnd drops a trailing separator, which would
                // otherwise make GetDirectoryName return the same folder.
                while (!File.Exists(Path.Combine(dir, "Directory.Build.props")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }

        private string Dir(string name)
        {
            var dir = Path.Combine(Root, name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        public string ReleaseFolder => Path.Combine(To, Release);

        /// <summary>
        /// The installer writes this protocol next to its executable.
        /// </summary>
        public string Protocol => File.ReadAllText(Path.Combine(Exe, ".SilentInstall_protocol.log"));

        public string CodeProtocol => File.ReadAllText(Path.Combine(Cache, ".logs", "protocol.log"));

        /// <summary>
        /// Empty when no logged command was called during the run.
        /// </summary>
        public string Installers => File.Exists(StubLog) ? File.ReadAllText(StubLog) : string.Empty;

        /// <summary>
        /// Arguments alternate entry name and content, so ("FCC.exe", "v2", "_info.txt", "Patch 1")
        /// gives two entries. Names with "/" put entries into subfolders, and the target folder is
        /// created first.
        /// </summary>
        public static void WriteZip(string file, params string[] nameContentPairs)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                for (var i = 0; i < nameContentPairs.Length; i += 2)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(nameContentPairs[i]).Open()))
                        writer.Write(nameContentPairs[i + 1]);
                }
            }
        }

        /// <summary>
        /// Paths are relative to From; missing folders are created and an existing file is
        /// overwritten.
        /// </summary>
        public void Write(string relativePath, string content)
        {
            var file = Path.Combine(From, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }

        /// <summary>
        /// Release archives of a release: the program archive with Label.ID and a file to register, and the two
        /// language archives.
        /// </summary>
        public void WriteRelease(string release)
        {
            // The program archive holds DLLRegister.txt, whose content names x86/lib.dll as the
            // file to register.
            WriteZip(Path.Combine(From, release + ".z"), "Label.ID", release, "FCC.exe", "v1", "x86/lib.dll", "lib",
                "DLLRegister.txt", "x86/lib.dll");
            WriteZip(Path.Combine(From, release + "-DEU.z"), "Help/DEU/index.htm", "de");
            WriteZip(Path.Combine(From, release + "-ENG.z"), "Help/ENG/index.htm", "en");
        }

        /// <summary>
        /// The input of a complete installation: release, components, one patch and a licence file.
        /// </summary>
        public void WriteInput(string components = "<Components/>")
        {
            // First line is the release name, second line its display name.
            Write("LabelRelease.ID", Release + "\nRelease 2024-2\n");
            WriteRelease(Release);
            WriteZip(Path.Combine(From, "ZenneliaAddon", "eDocPrintPro.zip"), "eDocPrintPro.exe", "setup");
            Write("C-2024-2.xml", components);
            // Patch list entries are paths relative to From.
            Write(Path.Combine(Release, "Patchlist2_z.txt"), Release + "/Patch01.z\n");
            WriteZip(Path.Combine(From, Release, "Patch01.z"), "FCC.exe", "v2", "_info.txt", "Patch 1");
            Write("customer.CCR", "licence");
        }

        /// <summary>
        /// Returns the hash as uppercase hex pairs separated by hyphens, the format
        /// BitConverter.ToString gives.
        /// </summary>
        public static string Md5(string file)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file)));
        }

        /// <summary>
        /// Overwrites Installation.ini with a comment line and the three path settings, then the
        /// given extra lines.
        /// </summary>
        public void WriteIni(params string[] lines)
        {
            File.WriteAllLines(Path.Combine(Exe, "Installation.ini"),
                new[] { "# Test", "InstallationFrom=" + From, "InstallationTo=" + To, "WorkingDir=" + Work }.Concat(lines));
        }

        public int Run(string arguments = "")
        {
            var startInfo = new ProcessStartInfo(Path.Combine(Exe, "ElriDex.exe"), arguments) { UseShellExecute = false };
            startInfo.EnvironmentVariables["HOME"] = Home;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            // Dir also creates the folder, which is reused if Run is called again.
            startInfo.EnvironmentVariables["TMPDIR"] = Dir("tmp");
            startInfo.EnvironmentVariables["ZENNELIA_STUB_LOG"] = StubLog;
            // The commands in stubs/bin are found before the system's own, so the calls to them
            // land in the log.
            startInfo.EnvironmentVariables["PATH"] = Path.Combine(RepoRoot, "stubs", "bin") + Path.PathSeparator + startInfo.EnvironmentVariables["PATH"];
            using (var process = Process.Start(startInfo))
            {
                // Mono 6.8 now and then hangs in its own shutdown after Environment.Exit (the exiting thread and the
                // Timer-Scheduler thread wait on each other). ElriDex sleeps 3 s after "Installation abgeschlossen!" and
                // then exits with 0: when the process is still there 30 s after that line, it counts as that exit.
                var ended = DateTime.MinValue;
                // Polls once a second; after 180 polls, about three minutes, the test fails.
                for (var waited = 0; !process.WaitForExit(1000); waited++)
                {
                    Assert.True(waited < 180, "ElriDex did not end");
                    // The time of the completion line is taken only once, on the first poll that
                    // finds it.
                    if (ended == DateTime.MinValue && File.Exists(Path.Combine(Exe, ".SilentInstall_protocol.log"))
                        && Protocol.Contains("Installation abgeschlossen!"))
                        ended = DateTime.Now;
                    if (ended != DateTime.MinValue && DateTime.Now - ended > TimeSpan.FromSeconds(30))
                    {
                        process.Kill();
                        return 0;
                    }
                }
                // Exit code of a process that ended by itself within the polling.
                return process.ExitCode;
            }
        }

        private string ValuesFile(string hive, string key)
        {
            // CurrentUser lives under the HOME given to the process and every other hive under
            // MONO_REGISTRY_PATH; key parts are lowercased, so ("LocalMachine", @"Software\A\B")
            // gives Registry/LocalMachine/software/a/b/values.xml.
            var root = hive == "CurrentUser" ? Path.Combine(Home, ".mono", "registry", "CurrentUser") : Path.Combine(Registry, hive);
            return Path.Combine(new[] { root }.Concat(key.ToLowerInvariant().Split('\\')).Concat(new[] { "values.xml" }).ToArray());
        }

        /// <summary>
        /// A value of Mono's file registry; null when it is not there.
        /// </summary>
        public string GetRegistry(string hive, string key, string name)
        {
            var file = ValuesFile(hive, key);
            return File.Exists(file)
                ? XDocument.Load(file).Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name)?.Value
                : null;
        }

        public void SetRegistry(string hive, string key, string name, string value)
        {
            var file = ValuesFile(hive, key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var root = File.Exists(file) ? XDocument.Load(file).Root : new XElement("values");
            // Adds a new value element typed string; an existing value of the same name stays in
            // place, and GetRegistry would still return the older one.
            root.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", "string"), value));
            File.WriteAllText(file, root.ToString(), Encoding.UTF8);
        }

        public XElement Connections(string folder) => XDocument.Load(Path.Combine(folder, "Connections.XML")).Root;

        public void Dispose()
        {
            // Puts back the licence saved by the constructor, or removes one the run created when
            // there was none before.
            if (_systemLicence != null)
                File.WriteAllBytes(SystemLicence, _systemLicence);
            else if (File.Exists(SystemLicence))
                File.Delete(SystemLicence);
            try
            {
                // A failed removal of the temporary folder is ignored, so only the licence restore
                // can make Dispose fail.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
