/*
 * Gives each test its own folder tree under the system temp folder and a registry kept as Mono's
 * XML value files, seeded by the constructor with install, cache, working, user and download
 * paths. SetValue and GetValue turn a hive and a backslash key into a folder path ending in
 * values.xml, so the test and the admin program started by Run read the same data. Run starts the
 * program under mono with the environment built by SetEnvironment, which points HOME,
 * MONO_REGISTRY_PATH and TMPDIR at this machine and puts the repository's stubs/bin first on PATH.
 * Zip, PrepareDownload and PrepareReleaseFolder lay out inputs, while StubCalls and Protocol read
 * back what ran.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace AdminProgram.Tests
{
    /// <summary>
    /// A machine of its own for one test: Mono file registry (HKLM under Registry, HKCU under Home), temp folder,
    /// installation, cache, working and local download folders, and the log of the Windows-program stand-ins.
    /// The registry is seeded and read as files, so the admin program, run as a process, sees it as it is.
    /// </summary>
    public sealed class Machine : IDisposable
    {
        public const string Vendor = @"Software\Valsatec + Beldevan GmbH";
        /// <summary>
        /// Key of the folder values seeded below: InstallPath, ZenneliaCache and RootPath in the
        /// machine hive, UserPath in the user hive.
        /// </summary>
        public const string Directories = Vendor + @"\Globals\Directories";
        /// <summary>
        /// Names the archives PrepareDownload writes and the folder ReleaseFolder points to under
        /// Inst.
        /// </summary>
        public const string Release = "R-2024-2";

        /// <summary>
        /// Computed once for the type; it is null when no ancestor of the base directory holds
        /// stubs/bin, and SetEnvironment needs it set.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();
        public static readonly string AdminProgram = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenneliaSoftware.exe");

        public readonly string Root, Home, Registry, Tmp, Inst, Cache, Work, Download, StubLog;

        /// <summary>
        /// With home and registry given (the test host's own), this process and the programs it starts share them.
        /// </summary>
        public Machine(string home = null, string registry = null)
        {
            // A fresh GUID in "N" form, 32 hex digits without dashes, keeps tests running side by
            // side out of each other's folders.
            Root = Path.Combine(Path.GetTempPath(), "AdminProgram.Tests", Guid.NewGuid().ToString("N"));
            Home = home ?? Path.Combine(Root, "home");
            Registry = registry ?? Path.Combine(Root, "machine");
            // Only when no home is given does Tmp get a folder under Root; with a shared home the
            // system temp folder is kept.
            Tmp = home == null ? Path.Combine(Root, "tmp") : Path.GetTempPath();
            Inst = Path.Combine(Root, "inst");
            Cache = Path.Combine(Root, "cache");
            Work = Path.Combine(Root, "work");
            Download = Path.Combine(Root, "download");
            StubLog = Path.Combine(Root, "stub.log");
            // Work/User is created too, because UserPath is seeded to point there.
            foreach (var folder in new[] { Home, Registry, Tmp, Inst, Cache, Work, Download, Path.Combine(Work, "User") })
                Directory.CreateDirectory(folder);
            // Each SetLm or SetCu call loads, edits and rewrites one values.xml, so the order of
            // these seeds does not matter.
            SetLm(Directories, "InstallPath", Inst);
            SetLm(Directories, "ZenneliaCache", Cache);
            SetLm(Directories, "RootPath", Work);
            SetCu(Directories, "UserPath", Path.Combine(Work, "User"));
            SetCu(Vendor + @"\Globals\Settings", "LanguageAdmin", 1031);
            SetCu(Vendor + @"\Management", "DownloadLocalEnabled", 1);
            SetCu(Vendor + @"\Management", "DownloadLocal", Download);
        }

        public void Dispose()
        {
            // Only IOException is swallowed, so a folder still in use leaves files behind without
            // failing the test; a home or registry passed in lies outside Root and is never
            // deleted here.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        private static string FindRepoRoot()
        {
            // Walks up from the base directory one parent at a time and returns null once past the
            // filesystem root.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs", "bin")))
                dir = dir.Parent;
            return dir?.FullName;
        }

        public string HklmFolder => Registry;

        /// <summary>
        /// The user hive lives below Home, so the HOME that SetEnvironment passes on lets the
        /// started program find the same values.
        /// </summary>
        public string HkcuFolder => Path.Combine(Home, ".mono", "registry");

        private static string ValuesFile(string hiveFolder, string hive, string key)
        {
            // Example: folder R, hive "LocalMachine" and key Software\A\B give
            // R/LocalMachine/software/a/b/values.xml; only the key parts are lowercased, not the
            // hive name.
            return Path.Combine(new[] { hiveFolder, hive }.Concat(key.Split('\\').Select(k => k.ToLowerInvariant())).Concat(new[] { "values.xml" }).ToArray());
        }

        public static void SetValue(string hiveFolder, string hive, string key, string name, object value)
        {
            var file = ValuesFile(hiveFolder, hive, key);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // An existing file is loaded so other names under the same key survive the rewrite.
            var doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("values"));
            // Dropping every value of this name first keeps names unique, so setting twice
            // replaces instead of duplicating.
            doc.Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Remove();
            // Only an int is typed "int"; any other object, a long or bool included, is stored as
            // a string from ToString.
            doc.Root.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", value is int ? "int" : "string"), value.ToString()));
            doc.Save(file);
        }

        public static string GetValue(string hiveFolder, string hive, string key, string name)
        {
            var file = ValuesFile(hiveFolder, hive, key);
            if (!File.Exists(file))
                return null;
            // Returns the element text whatever its type, and null when the key file or the name
            // is missing.
            return XDocument.Load(file).Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).FirstOrDefault();
        }

        public void SetLm(string key, string name, object value) => SetValue(HklmFolder, "LocalMachine", key, name, value);

        public void SetCu(string key, string name, object value) => SetValue(HkcuFolder, "CurrentUser", key, name, value);

        public string GetLm(string key, string name) => GetValue(HklmFolder, "LocalMachine", key, name);

        /// <summary>
        /// One line per entry in the file named to started programs through ZENNELIA_STUB_LOG; an
        /// empty array before anything has written to it.
        /// </summary>
        public string[] StubCalls => File.Exists(StubLog) ? File.ReadAllLines(StubLog) : new string[0];

        public string Protocol
        {
            get
            {
                // Read from .logs under the cache folder; empty while the admin program has not
                // written it.
                var file = Path.Combine(Cache, ".logs", "protocol.log");
                return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
            }
        }

        public string ReleaseFolder => Path.Combine(Inst, Release);

        /// <summary>
        /// The environment of a program started here: this machine's registry and folders, stand-ins first on PATH.
        /// </summary>
        public void SetEnvironment(Action<string, string> set, bool withRegistry = true)
        {
            // With withRegistry false only the log variable and PATH are set, leaving the caller's
            // HOME, registry and temp folder in place.
            if (withRegistry)
            {
                set("HOME", Home);
                set("MONO_REGISTRY_PATH", Registry);
                set("TMPDIR", Tmp);
            }
            set("ZENNELIA_STUB_LOG", StubLog);
            var path = System.Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            var stubs = Path.Combine(RepoRoot, "stubs", "bin");
            set("PATH", path.StartsWith(stubs + Path.PathSeparator) ? path : stubs + Path.PathSeparator + path);
        }

        /// <summary>
        /// Runs the admin program with the arguments and returns its exit code.
        /// </summary>
        public int Run(params string[] args)
        {
            // The program path and every argument go through Quote, so an argument with spaces
            // stays one argument.
            var startInfo = new ProcessStartInfo("mono", Quote(AdminProgram) + " " + string.Join(" ", args.Select(Quote)))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // Variables set on startInfo apply only to the child, not to this test process.
            SetEnvironment((name, value) => startInfo.EnvironmentVariables[name] = value);
            using (var process = Process.Start(startInfo))
            {
                // Empty handlers with asynchronous reads keep draining both redirected pipes so
                // the child cannot stall on a full buffer; the output itself is thrown away.
                process.OutputDataReceived += (s, e) => { };
                process.ErrorDataReceived += (s, e) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // 180000 milliseconds is three minutes; on timeout the process is killed and the
                // test fails with the arguments in the message.
                if (!process.WaitForExit(180000))
                {
                    process.Kill();
                    Assert.Fail("admin program did not end: " + string.Join(" ", args));
                }
                // The wait without a timeout also lets the asynchronous output reads finish before
                // ExitCode is read.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Only double quotes are escaped; a"b becomes "a\"b" with the surrounding quotes added.
        /// </summary>
        private static string Quote(string arg) => "\"" + arg.Replace("\"", "\\\"") + "\"";

        public static void Zip(string file, params (string Name, string Content)[] entries)
        {
            // Creating the parent first lets targets in subfolders, such as
            // Download/R-2024-2/Patch01.zip, be written directly.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var archive = ZipFile.Open(file, ZipArchiveMode.Create))
            {
                foreach (var entry in entries)
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(entry.Name).Open()))
                        writer.Write(entry.Content);
                }
            }
        }

        /// <summary>
        /// The local download folder of a release: the release with its language archives, one patch, the help.
        /// </summary>
        public void PrepareDownload()
        {
            // The base archive carries Label.ID holding the release name and a DLLRegister.txt
            // naming a.dll, which is packed alongside it.
            Zip(Path.Combine(Download, Release + ".z"), ("Label.ID", Release), ("Zennelia.txt", "base"),
                ("DLLRegister.txt", "a.dll"), ("a.dll", "x"));
            Zip(Path.Combine(Download, Release + "-DEU.z"), ("de/strings.txt", "de"));
            Zip(Path.Combine(Download, Release + "-ENG.z"), ("en/strings.txt", "en"));
            Zip(Path.Combine(Download, Release, "Patch01.zip"), ("Zennelia.txt", "patched 1"));
            // The patch list holds one line, the patch path relative to Download, ended by "\n".
            File.WriteAllText(Path.Combine(Download, Release, "Patchlist2_z.txt"), Release + "/Patch01.zip\n");
            Zip(Path.Combine(Download, Release, "Help_DEU.z"), ("Help/index.html", "<html/>"));
        }

        /// <summary>
        /// A release folder ready to register: Label.ID and one file in DLLRegister.txt.
        /// </summary>
        public string PrepareReleaseFolder(string name, string dll)
        {
            // Existing files of the same names are overwritten; the dll name also becomes a file
            // whose content is "x".
            var folder = Path.Combine(Inst, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Label.ID"), name);
            File.WriteAllText(Path.Combine(folder, "DLLRegister.txt"), dll);
            File.WriteAllText(Path.Combine(folder, dll), "x");
            return folder;
        }
    }
}
