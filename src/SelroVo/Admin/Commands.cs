using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SelroVo.Models;

namespace SelroVo.Admin
{
    /// <summary>
    /// Startet das Admin-Programm: ZenneliaSoftware.exe selbst, aufgerufen mit den Schaltern aus
    /// <see cref="Command"/> und Constants.Command*. Sein Exitcode 0 bedeutet Erfolg.
    /// </summary>
    public static class Commands
    {
        public static string GetAdminProgram()
        {
            var folder = Path.GetDirectoryName(typeof(Commands).Assembly.Location) ?? string.Empty;
            return Path.Combine(folder, Constants.ProgramFSN);
        }

        public static void Execute(string releaseName, string releaseFolder, string parameters, bool useShell)
        {
            StartAdminProgram(releaseName, releaseFolder, parameters, null, null, useShell);
        }

        /// <summary>
        /// Startet das Admin-Programm mit Release, Ordner und Nebeninstallation vor den übrigen Argumenten,
        /// z. B. -release "R-2024-2" -folder "C:\Zennelia\R-2024-2" -copy -autoexec, und wartet auf sein Ende.
        /// useShell startet es über die Shell mit Administratorrechten ("runas").
        /// </summary>
        public static int StartAdminProgram(string releaseName, string releaseFolder, string arguments,
            string releaseNameSideInstallation, string releaseFolderSideInstallation, bool useShell)
        {
            var args = new List<string>();
            AddArgument(args, Command.ReleaseCommand, releaseName);
            AddArgument(args, Command.Folder, releaseFolder);
            AddArgument(args, Command.ReleaseCommandSideInstallation, releaseNameSideInstallation);
            AddArgument(args, Command.FolderSideInstallation, releaseFolderSideInstallation);
            if (!string.IsNullOrEmpty(arguments))
                args.Add(arguments);
            var startInfo = new ProcessStartInfo(GetAdminProgram(), string.Join(" ", args)) { UseShellExecute = useShell };
            if (useShell)
                startInfo.Verb = "runas";
            try
            {
                Logging.Default.Info("Admin program: " + startInfo.Arguments);
                using (var process = Process.Start(startInfo))
                {
                    if (process == null)
                        return -1;
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Logging.Default.Error("Admin program: " + ex.Message);
                return -1;
            }
        }

        private static void AddArgument(List<string> args, string name, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;
            args.Add(name);
            args.Add("\"" + value + "\"");
        }

        /// <summary>
        /// Speichert die Aktionsliste im Temp-Ordner für "-actionlist" und gibt den Dateinamen zurück.
        /// </summary>
        public static string SaveActionlistForAdmin(List<InstallAction> actionlist)
        {
            var file = Path.Combine(Path.GetTempPath(), "ZenneliaActionlist_" + DateTime.Now.Ticks + ".xml");
            InstallAction.Save(actionlist, file);
            return file;
        }

        /// <summary>
        /// Übernimmt den Layoutordner des Benutzers für alle Benutzer des Rechners (HKLM BasePath).
        /// </summary>
        public static void SaveLayoutToHKLM()
        {
            var layout = Settings.GetZenneliaLayoutPathCu();
            if (string.IsNullOrEmpty(layout))
                return;
            var data = Constants.KeyZenneliaDirectories + Constants.AlternateSeparator + Constants.RegItemLayoutPath + Constants.AlternateSeparator + layout;
            var actionlistPath = SaveActionlistForAdmin(new List<InstallAction> { new InstallAction(data, ActionType.SetHklm, true, true) });
            StartAdminProgram(null, null, Command.Actionlist + " " + Constants.PathApostrophe + actionlistPath + Constants.PathApostrophe, null, null, false);
        }
    }
}
