/*
 * Runs the printer configuration program as a child process and checks its exit code. Run finds
 * the repository root by walking up from the test output to Directory.Build.props, and starts
 * bin/FL.PdfPrinterConfig.exe. HOME, the Mono registry and TMPDIR point into a throwaway folder,
 * and ProgramW6432 is set only when a test passes a folder where the program then finds the
 * printer utility. The last test puts a shell script in place of that utility to check the order
 * and timing of delete and add.
 */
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
        private static int Run(string args, string programW6432 = null)
        {
            string dir = AppContext.BaseDirectory;
            // Walks up one folder at a time until Directory.Build.props is found; TrimEnd drops a
            // trailing separator so GetDirectoryName yields the parent rather than the same
            // folder.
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
                // Removing the inherited value first means the program sees ProgramW6432 only when
                // a test passes one.
                psi.EnvironmentVariables.Remove("ProgramW6432");
                if (programW6432 != null)
                    psi.EnvironmentVariables["ProgramW6432"] = programW6432;
                using (var p = Process.Start(psi))
                {
                    // A hang fails after 60 seconds instead of blocking the run.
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
            // With no switch the program changes nothing and exits 0.
            Assert.Equal(0, Run(""));
        }

        [Fact]
        public void Switch_WithoutDriver_ExitsInstallationInvalid()
        {
            // Under Mono the driver's COM object cannot be created by CLSID.
            Assert.Equal(3, Run("/a /n:TestPdf"));
        }

        [Fact]
        public void Reinit_AddsThePrinterAfterTheDeleteHasEnded()
        {
            // eDocPrintPro's utility, here a script that needs longer to delete than the pause after it
            string programs = Path.Combine(Path.GetTempPath(), "pdfcfg-" + Guid.NewGuid().ToString("N"));
            string util = Path.Combine(programs, "Common Files", "MAYComputer", "eDocPrintPro", "eDocPrintProUtil.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(util));
            // The script sleeps four seconds on /Delete and appends its first argument to a log
            // beside itself, so the log lists the calls in the order they finished.
            File.WriteAllText(util, "#!/bin/sh\n[ \"$1\" = /Delete ] && sleep 4\necho \"$1\" >> \"$0.log\"\n");
            try
            {
                // The script must be executable to be started as the utility.
                using (var chmod = Process.Start("chmod", "+x \"" + util + "\""))
                    chmod.WaitForExit();
                // The run still exits 3, as with the add switch and no driver, but the log shows
                // the add began only after the slow delete had finished.
                Assert.Equal(3, Run("/r /n:TestPdf", programs));
                Assert.Equal(new[] { "/Delete", "/AddPrinter" }, File.ReadAllLines(util + ".log"));
            }
            finally
            {
                Directory.Delete(programs, true);
            }
        }
    }
}
