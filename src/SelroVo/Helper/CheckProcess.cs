/*
 * Finds running release programs by process name before release files are replaced or the temp
 * folder is cleared. It reports them to the user and returns false when any are running. It can
 * also end the other running instances of the management program, keeping the current process
 * alive.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SelroVo.Helper
{
    /// <summary>
    /// Prüft, ob Programme der Release laufen, bevor ihre Dateien ersetzt oder der Temp-Ordner geleert wird.
    /// </summary>
    public static class CheckProcess
    {
        /// <summary>
        /// Executable names with extension. They are reduced to bare process names before
        /// comparing.
        /// </summary>
        private static readonly string[] ReleasePrograms =
        {
            Constants.ProgramFCC, Constants.ProgramPLT, Constants.ProgramSCN, Constants.ProgramFD, "ZenneliaCmd.exe"
        };

        private static string[] GetRunningReleasePrograms()
        {
            // Process names have no ".exe", so the extension is stripped here to make the
            // comparison match.
            var names = ReleasePrograms.Select(Path.GetFileNameWithoutExtension).ToList();
            return Process.GetProcesses()
                .Select(p =>
                {
                    try
                    {
                        // Reading ProcessName can throw for a process that has already exited.
                        // Such entries become null and are filtered out below.
                        return p.ProcessName;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                })
                .Where(n => n != null && names.Contains(n, StringComparer.OrdinalIgnoreCase))
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// true, wenn kein Programm der Release läuft; sonst Hinweis an den Benutzer und false.
        /// </summary>
        public static bool CheckAllClosed(Control form)
        {
            var running = GetRunningReleasePrograms();
            if (running.Length == 0)
                return true;
            // With a null form, the check returns false without telling the user.
            if (form != null)
                MessageBox.Show(form, "Bitte beenden Sie zuerst alle Zennelia-Programme: " + string.Join(", ", running),
                    Properties.Resources.RemarkFromCheck);
            return false;
        }

        public static bool CheckAllClosedForPatchInstallation(IWin32Window owner = null)
        {
            var running = GetRunningReleasePrograms();
            if (running.Length == 0)
                return true;
            // Always logs the running programs, even when no owner is given and no message box is
            // shown.
            Logging.Default.Warning("Patch installation: programs running: " + string.Join(", ", running));
            if (owner != null)
                MessageBox.Show(owner, "Die Patches werden installiert, sobald alle Zennelia-Programme beendet sind: " + string.Join(", ", running),
                    Properties.Resources.RemarkFromCheck);
            return false;
        }

        /// <summary>
        /// Beendet die anderen laufenden Instanzen von ZenneliaSoftware (vor dem Update der Verwaltung).
        /// </summary>
        public static void KillFsoProcesses()
        {
            // The current process ID is excluded so this instance never ends itself.
            var current = Process.GetCurrentProcess().Id;
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Constants.ProgramFSN)).Where(p => p.Id != current))
            {
                try
                {
                    // Kill does not wait for the process to exit. A failure is logged and the loop
                    // goes on with the next instance.
                    process.Kill();
                }
                catch (Exception ex)
                {
                    Logging.Default.Warning("KillFsoProcesses: " + ex.Message);
                }
            }
        }
    }
}
