using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SelroVo.Enums;
using SelroVo.IO;
using SelroVo.Models;
using SelroVo.Net;
using SelroVo.Registry;
using Microsoft.Win32;

namespace SelroVo.Installation
{
    /// <summary>
    /// Name, Patchstand und Aktivierung der Releases. Die aktive Release ist der Ordner, auf den
    /// HKLM "...\Globals\Directories\current" zeigt; ihr Name ist der Ordnername.
    /// </summary>
    public static class Release
    {
        public delegate void ReleaseCheckCompletedEventHandler(object sender, ReleaseCheckCompletedEventargs e);

        public delegate void ReleaseInstallationCompletedEventHandler();

        private const string ReleaseStatusFileName = "_releaseStatus.txt";

        /// <summary>
        /// Ausführbares Programm einer Release, das bei Registrierung und Patchinstallation mit
        /// "/registerStart", "/registerDone" oder "/sendreleaseinformation" gestartet wird.
        /// </summary>
        public const string AdaptationProgram = "InstallationAdaptation.exe";

        public static event EventHandler SetQualifiedReleaseCompleted;

        public static event EventHandler<ReleaseActivatedEventArgs> ReleaseActivated;

        /// <summary>
        /// Name der Release im angegebenen Ordner, ohne Angabe der aktiven Release; null, wenn keine aktiv ist.
        /// </summary>
        public static string GetInstalledReleaseName(string releaseFolder = null)
        {
            var folder = releaseFolder ?? Directories.GetInstalledReleaseFolder();
            if (string.IsNullOrEmpty(folder))
                return null;
            return Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        /// <summary>
        /// Erste Zeile von "LabelRelease.ID" (intern "LabelRelease.ID.Intern") der Downloadadresse; null, wenn nicht vorhanden.
        /// </summary>
        public static string GetNextReleaseNameFromDownload()
        {
            var labelFile = Settings.GetInternalStatus() ? Constants.LabelFileInternal : Constants.LabelFilePublic;
            var address = Helper.Common.WebAddressCombine(DownloadFunctions.GetDownLoadAddress(), labelFile);
            var localFile = Path.Combine(Directories.GetTempPath(), labelFile);
            Files.DeleteFile(localFile);
            DownloadFunctions.FileDownload(address, localFile);
            if (!File.Exists(localFile))
                return null;
            var name = File.ReadLines(localFile).FirstOrDefault()?.Trim();
            Files.DeleteFile(localFile);
            return string.IsNullOrEmpty(name) ? null : name;
        }

        public static string GetReleaseStatusFile(string releaseName, string releaseFolder)
        {
            if (string.IsNullOrEmpty(releaseFolder))
                releaseFolder = Directories.GetInstallationFolder(releaseName);
            return Path.Combine(releaseFolder ?? string.Empty, ReleaseStatusFileName);
        }

        /// <summary>
        /// Patchstand aus der Statusdatei ("R-2024-2/P03" gibt 3); 0 ohne Datei.
        /// </summary>
        private static int GetPatchLevel(string releaseName, string releaseFolder)
        {
            var statusFile = GetReleaseStatusFile(releaseName, releaseFolder);
            if (!File.Exists(statusFile))
                return 0;
            var parts = File.ReadLines(statusFile).FirstOrDefault()?.Split('/');
            if (parts == null || parts.Length != 2 || !parts[1].StartsWith("P"))
                return 0;
            return int.TryParse(parts[1].Substring(1), out var level) ? level : 0;
        }

        /// <summary>
        /// Releasename mit Patchstand, z. B. "R-2024-2 [P03]"; ohne Patch nur der Name. null = aktive Release.
        /// </summary>
        public static string GetQualifiedReleaseName(string releaseName)
        {
            string folder = null;
            if (string.IsNullOrEmpty(releaseName))
            {
                folder = Directories.GetInstalledReleaseFolder();
                releaseName = GetInstalledReleaseName(folder);
            }
            if (string.IsNullOrEmpty(releaseName))
                return string.Empty;
            var level = GetPatchLevel(releaseName, folder);
            return level > 0 ? $"{releaseName} [P{level:D2}]" : releaseName;
        }

        public static void SetQualifiedReleaseName(string releaseName)
        {
            var folder = Directories.GetInstallationFolder(releaseName);
            SetQualifiedReleaseName(releaseName, folder, GetPatchLevel(releaseName, folder));
        }

        /// <summary>
        /// Schreibt den Patchstand in die Statusdatei der Release und den Namen mit Patchstand nach
        /// HKLM "ZenneliaReleaseWithPatch".
        /// </summary>
        public static void SetQualifiedReleaseName(string releaseName, string releaseFolder, int patchLevel)
        {
            var statusFile = GetReleaseStatusFile(releaseName, releaseFolder);
            if (Directory.Exists(Path.GetDirectoryName(statusFile)))
                File.WriteAllText(statusFile, $"{releaseName}/P{Math.Max(patchLevel, 0):D2}");
            Functions.SetRegValue(Constants.RegKeyNemGroupZennelia, Constants.RegItemNemGroupZenneliaReleaseWithPatch,
                RegistryHive.LocalMachine, GetQualifiedReleaseNameFromFolder(releaseName, releaseFolder));
            SetQualifiedReleaseCompleted?.Invoke(null, EventArgs.Empty);
        }

        private static string GetQualifiedReleaseNameFromFolder(string releaseName, string releaseFolder)
        {
            var level = GetPatchLevel(releaseName, releaseFolder);
            return level > 0 ? $"{releaseName} [P{level:D2}]" : releaseName;
        }

        /// <summary>
        /// Meldet, dass eine Release aktiviert wurde.
        /// </summary>
        public static void OnReleaseActivated(bool checkForUpdates)
        {
            ReleaseActivated?.Invoke(null, new ReleaseActivatedEventArgs(checkForUpdates));
        }

        /// <summary>
        /// Startet das Anpassungsprogramm der Release mit dem Argument und wartet auf sein Ende.
        /// </summary>
        public static void InstallationAdaptation(string argument, string releaseFolder)
        {
            var program = Path.Combine(releaseFolder ?? string.Empty, AdaptationProgram);
            if (!File.Exists(program))
            {
                Logging.Default.Info($"InstallationAdaptation {argument}: {AdaptationProgram} not found");
                return;
            }
            try
            {
                var process = Process.Start(new ProcessStartInfo(program, argument)
                {
                    UseShellExecute = false,
                    WorkingDirectory = releaseFolder
                });
                process?.WaitForExit();
                Logging.Default.Info($"InstallationAdaptation {argument}: exit code {process?.ExitCode}");
            }
            catch (Exception ex)
            {
                Logging.Default.Error($"InstallationAdaptation {argument}: {ex.Message}");
            }
        }

        /// <summary>
        /// Lässt die Native Images der .NET-Assemblies nach einer Installation erneuern (ngen.exe des Frameworks).
        /// </summary>
        public static void NGEN_Optimization()
        {
            var ngen = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "ngen.exe");
            if (!File.Exists(ngen))
            {
                Logging.Default.Info("NGEN not available: " + ngen);
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo(ngen, "update /queue") { UseShellExecute = false, CreateNoWindow = true });
            }
            catch (Exception ex)
            {
                Logging.Default.Warning("NGEN: " + ex.Message);
            }
        }

        /// <summary>
        /// Aktion für den Installationsmonitor; Data ist die aktive Release.
        /// </summary>
        public static InstallAction GetInstallAction(ActionType type, int option = 0)
        {
            return new InstallAction(GetInstalledReleaseName(), type, true, option == 0);
        }

        /// <summary>
        /// Übernimmt ein Installationsmedium mit "ZenneliaSync.Controlled.txt" als lokale Downloadquelle.
        /// </summary>
        public static void SetLocalServerDefault()
        {
            DownloadFunctions.CheckLocalDownloadSettings();
        }

        public static void ShowReleaseInfo(IWin32Window owner, string releaseName)
        {
            var folder = Directories.GetInstallationFolder(releaseName);
            var labelFile = Path.Combine(folder, Constants.LabelFileInstallation);
            var text = GetQualifiedReleaseName(releaseName) + System.Environment.NewLine + folder;
            if (File.Exists(labelFile))
                text += System.Environment.NewLine + File.ReadAllText(labelFile);
            MessageBox.Show(owner, text, Properties.Resources.ZenneliaSoftware);
        }

        /// <summary>
        /// Meldet UpdateAvailable, wenn die angebotene Release noch nicht installiert ist.
        /// </summary>
        public static void UpdateAvailable(string releaseName, ReleaseCheckCompletedEventHandler releaseCheckCompleted)
        {
            var installed = Directory.Exists(Directories.GetInstallationFolder(releaseName));
            releaseCheckCompleted?.Invoke(null, installed
                ? new ReleaseCheckCompletedEventargs(ReleaseCheckStatus.Ok, releaseName)
                : new ReleaseCheckCompletedEventargs(ReleaseCheckStatus.UpdateAvailable, releaseName));
        }
    }
}
