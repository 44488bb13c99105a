/*
 * Builds once per test process, in the static constructor, the installation the Configuration and
 * FileSystem tests run against: a release folder with FLKeys.xml and a compiled Start.exe, the
 * HKLM and HKCU directory values, and a ClassesRoot server entry pointing at Start.exe. Tests call
 * the empty Ensure only to trigger that setup, change the HKCU values through SetUserDirectories
 * and restore them afterwards, and read Start.exe's argument log through WaitForLines.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace Zennelia.Tests
{
    /// <summary>
    /// A Zennelia installation as the installer leaves it: the HKLM and HKCU directory values
    /// under the vendor key, a release folder with FLKeys.xml and a small managed program
    /// (Start.exe logs its arguments to started.log beside it).
    /// </summary>
    internal static class Installation
    {
        public const string VendorKey = @"SOFTWARE\Valsatec + Beldevan GmbH\Globals";
        public const string DormebexKey = @"SOFTWARE\Dormebex Engineering Group\Zennelia";

        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// ReleasePath and StartExe are built from folders already set.
        /// </summary>
        public static readonly string InstallPath = Isolation.NewFolder("install");
        public static readonly string ReleasePath = Path.Combine(InstallPath, "R2023");
        public static readonly string BasePath = Isolation.NewFolder("base");
        public static readonly string UserPath = Isolation.NewFolder("user");
        public static readonly string TmpPath = Isolation.NewFolder("tmp");
        public static readonly string StartExe = Path.Combine(ReleasePath, "Start.exe");
        public static readonly string StartedLog = Path.Combine(ReleasePath, "started.log");

        /// <summary>
        /// Program 10176 is the only one whose FileName (Start.exe) gets built; FL3.exe for 287 and
        /// FL4.exe for 288 never exist, and 4711 appears nowhere, which the configuration tests
        /// rely on.
        /// </summary>
        private const string FlKeys = @"<Zennelia>
  <LicenseList>
    <License><Key>287</Key><ShortName>fl/3</ShortName><Version>01/23</Version><Name><Default>Flächen</Default></Name></License>
    <License><Key>5001</Key><ShortName>opt</ShortName><Name><Default>Zusatzmodul</Default></Name></License>
  </LicenseList>
  <ProgramList>
    <Program><Key>10176</Key><ShortName>fcc</ShortName><Version>01/23</Version><Name><Default>Control Center</Default></Name><FileName>Start.exe</FileName><StartArguments>/cc</StartArguments></Program>
    <Program><Key>287</Key><ShortName>fl/3</ShortName><Version>01/23</Version><Name><Default>Flächen</Default></Name><FileName>FL3.exe</FileName><DemoEnabled>1</DemoEnabled></Program>
    <Program><Key>288</Key><ShortName>fl/4</ShortName><Version>01/23</Version><Name><Default>Ohne Demo</Default></Name><FileName>FL4.exe</FileName></Program>
    <DCProgram><Key>30001</Key><ShortName>DCTest</ShortName><RegistryName>DCTest</RegistryName><GroupId>24</GroupId><HasOutput>1</HasOutput></DCProgram>
  </ProgramList>
</Zennelia>";

        static Installation()
        {
            // Creating ReleasePath also creates InstallPath above it.
            Directory.CreateDirectory(ReleasePath);
            File.WriteAllText(Path.Combine(ReleasePath, "FLKeys.xml"), FlKeys);
            // The compiled program appends its arguments, joined by spaces, as one line to
            // started.log in its own folder, ReleasePath, and returns the argument count as exit
            // code; the doubled quotes are single quotes in the generated source.
            Compile(StartExe, @"class Start { static int Main(string[] a) {
                System.IO.File.AppendAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, ""started.log""), string.Join("" "", a) + ""\n"");
                return a.Length; } }");

            // as the installer (ElriDex) writes them
            using (var key = Registry.LocalMachine.CreateSubKey(VendorKey + @"\Directories"))
            {
                // current and ExePath both name the release folder, so every lookup of the program
                // folder lands in R2023.
                key.SetValue("current", ReleasePath);
                key.SetValue("ExePath", ReleasePath);
                key.SetValue("InstallPath", InstallPath);
                key.SetValue("BasePath", BasePath);
                key.SetValue("TmpPath", TmpPath);
            }

            // HKCU starts with the same tmp, user and base folders; tests change them and then
            // call this again with these three values.
            SetUserDirectories(TmpPath, UserPath, BasePath);

            using (var key = Registry.ClassesRoot.CreateSubKey(@"DCTest.Dokument\protocol\StdFileEditing\server"))
            {
                // An empty value name sets the key's default value, here the path of Start.exe.
                key.SetValue("", StartExe);
            }
        }

        /// <summary>
        /// Empty on purpose: any call guarantees the static constructor has run.
        /// </summary>
        public static void Ensure()
        {
        }

        /// <summary>
        /// Overwrites all three HKCU directory values at once, so a test can bend one of them, even
        /// to a missing folder or an empty string, and restore the set afterwards.
        /// </summary>
        public static void SetUserDirectories(string tmp, string user, string basePath)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(VendorKey + @"\Directories"))
            {
                key.SetValue("TmpPath", tmp);
                key.SetValue("UserPath", user);
                key.SetValue("BasePath", basePath);
            }
        }

        public static void Compile(string exe, string source)
        {
            // Compiles the source into a console executable at the given path.
            var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe }, source);
            if (result.Errors.HasErrors)
            {
                // All compiler errors are joined into the message, so a broken Start.exe stops the
                // setup right away.
                throw new InvalidOperationException(string.Join("\n", result.Errors.Cast<CompilerError>()));
            }
        }

        /// <summary>Waits until the file has at least that many lines.</summary>
        public static string[] WaitForLines(string file, int count)
        {
            // Polls every 100 ms, at most 300 times (about 30 seconds); with count 0 the loop is
            // skipped and the current lines are returned at once, e.g. waiting for before + 1 = 4
            // returns as soon as the file has 4 lines.
            for (int i = 0; i < 300 && count > 0; i++)
            {
                if (File.Exists(file))
                {
                    var lines = File.ReadAllLines(file);
                    if (lines.Length >= count)
                    {
                        return lines;
                    }
                }

                Thread.Sleep(100);
            }

            // After the time runs out the lines found so far, or an empty array when the file is
            // missing, are returned, so the caller's Assert.Contains reports the missing line.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }
    }
}
