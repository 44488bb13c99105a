using System;
using System.Threading;
using System.Windows.Forms;
using SelroVo.Dialogs;
using SelroVo.Helper;
using SelroVo.Installation;
using SelroVo.Models;
using SelroVo.Net;
using SelroVo.Registry;

namespace SelroVo
{
    internal static class Program
    {
        /// <summary>
        /// Startoptionen, die das Startfenster selbst auswertet: die drei Updates und die Seiten des
        /// Konfigurationsdialogs. "/management" (Start aus FCC) und jede andere Angabe zeigen nur
        /// das Startfenster.
        /// </summary>
        internal static readonly string[] WindowOptions =
        {
            Constants.ReleaseUpdateArgument, Constants.PatchUpdateArgument, Constants.FsoUpdateArgument,
            Constants.FSOArgumentDatabase, Constants.FSOArgumentLicense, Constants.FSOArgumentSettings,
            Constants.FSOArgumentRelease, Constants.FSOArgumentComponent, Constants.FSOArgumentService
        };

        [STAThread]
        private static int Main(string[] args)
        {
            // Ein Schalter "-xxx" (SelroVo.Admin.Command) führt diese Operation des
            // Administrationsprogramms aus und endet mit ihrem Code.
            if (args.Length > 0 && args[0].StartsWith("-"))
            {
                return Admin.Dispatcher.Run(args);
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Settings.CheckUserSettings();

            var option = args.Length > 0 ? args[0].ToLowerInvariant() : null;
            switch (option)
            {
                case Constants.FSOArgumentTeamviewer:
                    Common.StartTeamViewerWithDialog();
                    return 0;
                case Constants.FSOArgumentInstallEdocWithZenneliaPDF:
                    return Common.InstallEdocWithZenneliaPDF();
                case Constants.FSOArgumentInstallFRILOPDFOnly:
                    return Common.InstallFRILOPDFOnly();
                case Constants.FSOArgumentDownloadDemo:
                case Constants.FSOArgumentDownloadDemoFolders:
                    return DownloadDemoProjects(option == Constants.FSOArgumentDownloadDemoFolders);
            }
            Application.Run(CreateStartForm(option));
            return 0;
        }

        /// <summary>
        /// Das Startfenster, wie es der Start zeigt. Mit einem Update-Schalter (vom Update-Hinweis, der
        /// schon geprüft hat) werden die gespeicherten Ergebnisse gleich zu Schaltflächen.
        /// </summary>
        internal static StartForm CreateStartForm(string option)
        {
            var startOption = Array.IndexOf(WindowOptions, option) >= 0 ? option : null;
            var form = new StartForm
            {
                StartOption = startOption,
                UpdatesAlreadyChecked = startOption == Constants.ReleaseUpdateArgument
                                        || startOption == Constants.PatchUpdateArgument
                                        || startOption == Constants.FsoUpdateArgument
            };
            form.UpdateCheckRequested += (sender, e) => CheckUpdates(form);
            return form;
        }

        /// <summary>
        /// Prüft FSO, Patches und die nächste Release, speichert jedes Ergebnis in HKCU Management,
        /// wo die Schaltflächen des Startfensters es lesen, und meldet es dem Fenster. DC prüft das
        /// Fenster selbst.
        /// </summary>
        private static void CheckUpdates(StartForm form)
        {
            var updateFunctions = new UpdateFunctions();

            MyGlobals.FSNCheckRunning = true;
            updateFunctions.OnFsoCheckCompleted += (sender, e) =>
            {
                Functions.SetZenneliaCuManagement(Constants.RegItemFSOStatus, (int)e.FSNStatus);
                MyGlobals.FSNCheckRunning = false;
                form.UpdateCheckCompleted(StartForm.UpdateCheckType.Fso);
            };
            updateFunctions.CheckFsnAsync();

            EventHandler<PatchCompletedEventArgs> patchCompleted = null;
            patchCompleted = (sender, e) =>
            {
                Patches.OnPatchCompleted -= patchCompleted;
                Functions.SetZenneliaCuManagement(Constants.RegItemPatchStatus, e.PatchStatusValue);
                form.UpdateCheckCompleted(StartForm.UpdateCheckType.Patch);
            };
            Patches.OnPatchCompleted += patchCompleted;
            updateFunctions.CheckPatches();

            MyGlobals.ReleaseCheckRunning = true;
            updateFunctions.CheckForNextRelease((sender, e) =>
            {
                Functions.SetZenneliaCuManagement(Constants.RegItemReleaseStatus, (int)e.ReleaseStatus);
                MyGlobals.ReleaseCheckRunning = false;
                form.UpdateCheckCompleted(StartForm.UpdateCheckType.Release);
            });
        }

        /// <summary>
        /// Lädt die Demoprojekte ohne Startfenster: in das ZENNELIA-Verzeichnis, mit "folders" in einen
        /// gewählten Ordner. Exitcode = Status des Downloads (0 = entpackt).
        /// </summary>
        private static int DownloadDemoProjects(bool selectFolder)
        {
            var folder = Settings.GetZenneliaRootPathLm();
            if (selectFolder)
            {
                using (var dialog = new FolderBrowserDialog
                {
                    SelectedPath = folder,
                    Description = Properties.Resources.SelectFolderForDemoProjects
                })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return 1;
                    }
                    folder = dialog.SelectedPath;
                }
            }
            var status = 1;
            using (var finished = new ManualResetEvent(false))
            {
                DownloadFunctions.DownloadDemoProjects(folder, new DownloadUnpackNoUI((sender, e) =>
                {
                    Logging.Default.Info(e.Message);
                    status = e.Status;
                    finished.Set();
                }));
                finished.WaitOne();
            }
            return status;
        }
    }
}
