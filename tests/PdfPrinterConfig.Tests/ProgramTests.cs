using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PdfPrinterConfig.Tests
{
    /// <summary>
    /// Starts FL.PdfPrinterConfig.exe the way its callers do and checks the exit code (Settings.State).
    /// </summary>
    public class ProgramTests
    {
        private static int Run(string args)
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Directory.Build.props")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            string home = Path.Combine(Path.GetTempPath(), "pdfcfg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            try
            {
                var psi = new ProcessStartInfo(Path.Combine(dir, "bin", "FL.PdfPrinterConfig.exe"), args) { UseShellExecute = false };
                psi.EnvironmentVariables["HOME"] = home;
                psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
                psi.EnvironmentVariables["TMPDIR"] = home;
                psi.EnvironmentVariables.Remove("ProgramW6432");
                using (var p = Process.Start(psi))
                {
                    Assert.True(p.WaitForExit(60000));
                    return p.ExitCode;
                }
            }
            finally
            {
                Directory.Delete(home, true);
            }
        }

        [Fact]
        public void NoSwitch_ExitsOk()
        {
            Assert.Equal(0, Run(""));
        }

        [Fact]
        public void Switch_WithoutDriver_ExitsInstallationInvalid()
        {
            // Under Mono the driver's COM object cannot be created by CLSID.
            Assert.Equal(3, Run("/a /n:TestPdf"));
        }
    }
}
