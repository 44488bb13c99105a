using System;
using System.IO;
// registry, static lists and the demo file are shared by the whole process
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]


namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Zennelia.Tests
{
    /// <summary>
    /// test.runsettings starts the test process with its own HOME and MONO_REGISTRY_PATH (Mono reads
    /// HOME once per process, so setting it here would come too late). This empties that folder
    /// before the first test and refuses to run against the real user's registry.
    /// </summary>
    internal static class Isolation
    {
        public static string Root { get; private set; }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Root = System.Environment.GetEnvironmentVariable("HOME");
            var local = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrEmpty(Root) || !Root.StartsWith(Path.GetTempPath().TrimEnd('/'), StringComparison.Ordinal)
                || !local.StartsWith(Root, StringComparison.Ordinal)
                || System.Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")?.StartsWith(Root, StringComparison.Ordinal) != true)
            {
                throw new InvalidOperationException("Tests need HOME and MONO_REGISTRY_PATH from test.runsettings, not " + Root + " / " + local);
            }

            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }

            Directory.CreateDirectory(Root);

            // stubs/bin first on PATH: the desktop opener and the Windows programs log to StubLog
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "stubs", "bin", "xdg-open")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }

            StubLog = Path.Combine(Root, "stub.log");
            System.Environment.SetEnvironmentVariable("ZENNELIA_STUB_LOG", StubLog);
            System.Environment.SetEnvironmentVariable("PATH", Path.Combine(dir ?? "", "stubs", "bin") + ":" + System.Environment.GetEnvironmentVariable("PATH"));
        }

        public static string StubLog { get; private set; }

        /// <summary>A new empty folder below the test HOME.</summary>
        public static string NewFolder(string name)
        {
            var path = Path.Combine(Root, name + "." + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
