/*
 * Runs install steps in the background and shows each result in a list. When shown, it builds the
 * step list if none was given, fills empty folders from the release names, and starts at once with
 * Autoexec. StartActions runs RunActions on a worker task; all UI changes go through OnUi.
 * RunCompleted returns to the UI thread to show the outcome, raise the completion event and
 * possibly close. After every step the whole list is written to the progress file, which is also
 * where results from the admin program are read back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using SelroVo.Admin;
using SelroVo.Database;
using SelroVo.Helper;
using SelroVo.Installation;
using SelroVo.IO;
using SelroVo.Models;
using SelroVo.Net;
using SelroVo.Registry;
using Microsoft.Win32;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Fenster, das eine Aktionsliste Schritt für Schritt mit Fortschritt ausführt (Release, Patches, Hilfe,
    /// Nebeninstallation, DC). Ohne Aktionsliste bildet es die Liste einer Releaseinstallation aus
    /// InstallZennelia, DownloadHelpFiles und InstallDc*. Schritte, die Administratorrechte brauchen, gibt
    /// es außerhalb des Admin-Programms (AsAdmin) an dieses weiter. Der Stand jedes Schritts wird in
    /// die Fortschrittsdatei geschrieben ("-readpreviousinstallationprogress" setzt dort fort).
    /// Mit Autoexec starten die Schritte sofort und das Fenster schließt sich nach einem fehlerfreien
    /// Lauf; ein Fehler bleibt mit seiner Meldung stehen (im Admin-Programm endet es mit dem Exitcode).
    /// </summary>
    public class InstallationMonitor : Form
    {
        /// <summary>
        /// File name in the temp folder. The same path is written by SaveProgress and read back
        /// after the admin program ends.
        /// </summary>
        public const string ProgressFileName = "ZenneliaInstallationProgress.xml";

        private const string FolderDatabases = "FBData";

        private readonly ListView _steps = new ListView
        {
            View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable,
            Location = new Point(12, 12), Size = new Size(456, 200), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
        };
        private readonly Label _status = new Label
        {
            Location = new Point(12, 218), Size = new Size(456, 34), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
        };
        private readonly ProgressBar _stepProgress = new ProgressBar
        {
            Location = new Point(12, 254), Size = new Size(456, 12), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
        };
        private readonly ProgressBar _progress = new ProgressBar
        {
            Location = new Point(12, 270), Size = new Size(456, 18), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
        };
        private readonly Button _start = new Button
        {
            Text = "Starten", Location = new Point(296, 294), Size = new Size(84, 24), Anchor = AnchorStyles.Bottom | AnchorStyles.Right
        };
        private readonly Button _close = new Button
        {
            Text = "Schließen", Location = new Point(384, 294), Size = new Size(84, 24), Anchor = AnchorStyles.Bottom | AnchorStyles.Right
        };

        /// <summary>
        /// True while a run is in progress. It blocks a second StartActions and cancels
        /// FormClosing.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Set by Fail or by a caught exception for the current step, and cleared before each step.
        /// RunActions turns it into ErrorMessage.
        /// </summary>
        private string _stepMessage;

        public InstallationMonitor()
        {
            Text = Properties.Resources.ZenneliaSoftware;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(480, 326);
            MinimizeBox = false;
            _steps.Columns.Add("Schritt", 300);
            _steps.Columns.Add("Ergebnis", 130);
            Controls.AddRange(new Control[] { _steps, _status, _stepProgress, _progress, _start, _close });
            _start.Click += (sender, e) => StartActions();
            _close.Click += (sender, e) => Close();
            Shown += InstallationMonitor_Shown;
            // Closing is refused while a run is in progress, including through the caption button;
            // _close is disabled at the same time.
            FormClosing += (sender, e) => e.Cancel = _running;
        }

        public string ReleaseName { get; set; }

        public string ReleaseFolder { get; set; }

        public string ReleaseNameSideInstallation { get; set; }

        public string ReleaseFolderSideInstallation { get; set; }

        /// <summary>
        /// Die Schritte starten ohne Rückfrage.
        /// </summary>
        public bool Autoexec { get; set; }

        /// <summary>
        /// Starts empty. The Shown handler replaces an empty or null list with
        /// CreateReleaseActionlist.
        /// </summary>
        public List<InstallAction> Actionlist { get; set; } = new List<InstallAction>();

        public bool DownloadHelpFiles { get; set; }

        public bool InstallZennelia { get; set; }

        public bool InstallDcFoundation { get; set; }

        public bool InstallDcSoil { get; set; }

        /// <summary>
        /// Invoked on the UI thread, and only after a run in which every step that ran ended Ok.
        /// </summary>
        public Release.ReleaseInstallationCompletedEventHandler ReleaseInstallationCompleted { get; set; }

        /// <summary>
        /// Läuft im Admin-Programm: alle Schritte werden hier ausgeführt.
        /// </summary>
        public bool AsAdmin { get; set; }

        /// <summary>
        /// Ergebnis des Laufs: None, solange keiner lief; Ok, wenn jeder Schritt gelang.
        /// </summary>
        public ActionResult Result { get; private set; }

        /// <summary>
        /// Meldung des fehlgeschlagenen Schritts.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public static string GetProgressFile()
        {
            return Path.Combine(Directories.GetTempPath(), ProgressFileName);
        }

        /// <summary>
        /// Aktionsliste einer Releaseinstallation: Release herunterladen, entpacken, Komponenten, kopieren,
        /// registrieren und aktivieren, Patches, Datenbanken (brauchen die aktive Release); danach Hilfe und DC.
        /// </summary>
        public List<InstallAction> CreateReleaseActionlist()
        {
            // The order of the list is the order of execution. For example, InstallZennelia plus
            // DownloadHelpFiles with a German admin UI gives the nine release steps followed by
            // DownloadGermanHelp, UnpackGermanHelp and CopyHelpFiles.
            var types = new List<ActionType>();
            if (InstallZennelia)
                types.AddRange(new[]
                {
                    ActionType.DownloadRelease, ActionType.UnpackRelease, ActionType.PrepareComponents, ActionType.InstallComponents,
                    ActionType.CopyRelease, ActionType.UnregisterActiveRelease, ActionType.RegisterRelease, ActionType.PatchInstallation,
                    ActionType.CheckDatabases
                });
            if (DownloadHelpFiles)
            {
                var german = Localization.IsGermanAdminUI();
                // Only one help language is chosen, based on the admin UI language.
                types.Add(german ? ActionType.DownloadGermanHelp : ActionType.DownloadEnglishHelp);
                types.Add(german ? ActionType.UnpackGermanHelp : ActionType.UnpackEnglishHelp);
                types.Add(ActionType.CopyHelpFiles);
            }
            if (InstallDcFoundation)
                types.AddRange(new[] { ActionType.DownloadDcFoundation, ActionType.InstallDcFoundation });
            if (InstallDcSoil)
                types.AddRange(new[] { ActionType.DownloadDcSoil, ActionType.InstallDcSoil });
            return types.Select(t => new InstallAction(ReleaseName, t, true, true)).ToList();
        }

        private void InstallationMonitor_Shown(object sender, EventArgs e)
        {
            // A list passed in from outside, or restored by ReadPreviousInstallationProgress, is
            // kept as it is.
            if (Actionlist == null || Actionlist.Count == 0)
                Actionlist = CreateReleaseActionlist();
            // Folders are derived from the release names only when not already set, so folders
            // restored from the progress file win.
            if (string.IsNullOrEmpty(ReleaseFolder))
                ReleaseFolder = Directories.GetInstallationFolder(ReleaseName);
            if (string.IsNullOrEmpty(ReleaseFolderSideInstallation))
                ReleaseFolderSideInstallation = Directories.GetInstallationFolder(ReleaseNameSideInstallation);
            if (!string.IsNullOrEmpty(ReleaseName))
                Text = Properties.Resources.ZenneliaSoftware + " - " + ReleaseName;
            // Only visible actions get a row. Hidden actions still run, but ShowResult finds no
            // row for them.
            foreach (var action in Actionlist.Where(a => a.Visible))
            {
                var item = new ListViewItem(new[] { GetActionText(action), GetResultText(action.Result) }) { Tag = action };
                _steps.Items.Add(item);
            }
            if (Autoexec)
                StartActions();
        }

        private void OnUi(Action action)
        {
            // Calls after the form is disposed, or before its handle exists, are dropped. The
            // worker can therefore keep reporting after the window is gone.
            if (IsDisposed || !IsHandleCreated)
                return;
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        private void SetStatus(string text) => OnUi(() => _status.Text = text);

        private void SetStepProgress(int value, int max)
        {
            OnUi(() =>
            {
                _stepProgress.Maximum = Math.Max(max, 1);
                _stepProgress.Value = Math.Max(0, Math.Min(value, _stepProgress.Maximum));
            });
        }

        private void ShowResult(InstallAction action)
        {
            OnUi(() =>
            {
                foreach (ListViewItem item in _steps.Items)
                {
                    if (item.Tag == action)
                    {
                        item.SubItems[1].Text = GetResultText(action.Result);
                        item.ForeColor = action.Result == ActionResult.Failed ? Color.Red : SystemColors.WindowText;
                        item.EnsureVisible();
                    }
                }
            });
        }

        public void StartActions()
        {
            if (_running)
                return;
            _running = true;
            _start.Enabled = false;
            _close.Enabled = false;
            // Result and ErrorMessage are reset so a second run does not show the previous
            // outcome.
            Result = ActionResult.None;
            ErrorMessage = null;
            // The continuation runs whether RunActions finished or threw, so RunCompleted always
            // clears _running and enables Close.
            Task.Factory.StartNew(RunActions).ContinueWith(t => OnUi(RunCompleted));
        }

        /// <summary>
        /// Führt die Schritte der Reihe nach aus; bereits erledigte und abgeschaltete werden übersprungen.
        /// Außerhalb des Admin-Programms geht ab dem ersten Schritt, der Administratorrechte braucht, der Rest
        /// der Liste an das Admin-Programm ("-actionlist"). Der erste Fehler bricht ab, die übrigen Schritte
        /// gelten als abgebrochen.
        /// </summary>
        private void RunActions()
        {
            // The loop works on a copy of the list, but the InstallAction objects are shared.
            // Results set here are therefore visible in Actionlist and written by SaveProgress.
            var actions = Actionlist.ToList();
            var failed = false;
            for (var i = 0; i < actions.Count; i++)
            {
                var action = actions[i];
                // After a failure, every later step, whatever its state, is marked Canceled and
                // shown as such.
                if (failed)
                {
                    action.Result = ActionResult.Canceled;
                    ShowResult(action);
                    continue;
                }
                // Disabled steps and steps already Ok, for example after a resume, are skipped
                // without touching the bar.
                if (!action.Enabled || action.Result == ActionResult.Ok)
                    continue;
                // Shows the share of steps before this one. With 8 steps, index 2 gives 25
                // percent; RunCompleted sets 100 on success.
                var percent = Math.Min(100, i * 100 / actions.Count);
                OnUi(() => _progress.Value = percent);
                SetStepProgress(0, 1);
                SetStatus(GetActionText(action));
                // From the first step that needs admin rights, all remaining enabled steps not yet
                // Ok go to the admin program in one call, even those that would not need admin
                // rights. Their results come back into the same objects, the rows are refreshed
                // and the loop ends.
                if (!AsAdmin && NeedsAdmin(action.Type))
                {
                    failed = !ExecuteAsAdmin(actions.Skip(i).Where(a => a.Enabled && a.Result != ActionResult.Ok).ToList());
                    foreach (var done in actions.Skip(i))
                        ShowResult(done);
                    break;
                }
                _stepMessage = null;
                bool ok;
                try
                {
                    // An exception is logged and counts as a failure with its message, so a
                    // throwing step ends the run just like one that returns false.
                    ok = ExecuteAction(action);
                }
                catch (Exception ex)
                {
                    Logging.Default.Error(ex);
                    _stepMessage = ex.Message;
                    ok = false;
                }
                action.Result = ok ? ActionResult.Ok : ActionResult.Failed;
                Logging.Default.Info($"InstallationMonitor {action.Type} {action.Data}: {action.Result} {_stepMessage}");
                if (!ok)
                {
                    failed = true;
                    // The message from Fail is preferred. A step that returns false without one
                    // reports the generic failed text.
                    ErrorMessage = GetActionText(action) + ": " + (_stepMessage ?? GetResultText(ActionResult.Failed));
                }
                ShowResult(action);
                // The whole list is rewritten after each step, so a resume restarts at the first
                // step that is not Ok.
                SaveProgress();
            }
            // Only steps that ran affect the result, so a list with nothing left to do ends Ok.
            Result = failed ? ActionResult.Failed : ActionResult.Ok;
            SaveProgress();
        }

        /// <summary>
        /// Übergibt die Schritte als gespeicherte Aktionsliste dem Admin-Programm und übernimmt danach ihre
        /// Ergebnisse und die Fehlermeldung aus dessen Fortschrittsdatei; ohne diese zählt sein Exitcode.
        /// </summary>
        private bool ExecuteAsAdmin(List<InstallAction> actions)
        {
            SetStatus(Constants.AdminActionMessage);
            // The saved list file is passed to the admin program in quotes and deleted once it
            // returns. Its exit code 0 means success.
            var file = Commands.SaveActionlistForAdmin(actions);
            var exitCode = Commands.StartAdminProgram(ReleaseName, ReleaseFolder,
                Command.Actionlist + " " + Constants.PathApostrophe + file + Constants.PathApostrophe,
                ReleaseNameSideInstallation, ReleaseFolderSideInstallation, false);
            Files.DeleteFile(file);
            var progress = LoadProgress();
            var results = progress?.Actions;
            for (var i = 0; i < actions.Count; i++)
            {
                // Results are copied by position only when the saved list has the same count as
                // the handed-over steps. Otherwise every handed-over step gets Ok or Failed from
                // the exit code alone. For example, exit code 3 with no readable file marks them
                // all Failed, and ErrorMessage becomes the admin message followed by ": 3".
                actions[i].Result = results != null && results.Count == actions.Count ? results[i].Result
                    : exitCode == 0 ? ActionResult.Ok : ActionResult.Failed;
            }
            if (exitCode == 0)
                return true;
            ErrorMessage = progress?.ErrorMessage ?? Constants.AdminActionMessage + ": " + exitCode;
            return false;
        }

        private void RunCompleted()
        {
            _running = false;
            _close.Enabled = true;
            // On failure the overall bar stays where the failing step left it.
            _progress.Value = Result == ActionResult.Ok ? 100 : _progress.Value;
            _status.Text = Result == ActionResult.Ok ? "Alle Schritte wurden ausgeführt." : ErrorMessage;
            _status.ForeColor = Result == ActionResult.Ok ? SystemColors.ControlText : Color.Red;
            if (Result == ActionResult.Ok)
                ReleaseInstallationCompleted?.Invoke();
            else
                Logging.Default.Error("InstallationMonitor: " + ErrorMessage);
            // Im Admin-Programm meldet der Aufrufer den Fehler (Exitcode), sonst bleibt die Meldung stehen.
            if (Autoexec && (Result == ActionResult.Ok || AsAdmin))
            {
                // _running is already false at this point, so FormClosing does not cancel this
                // Close.
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        #region Fortschrittsdatei

        /// <summary>
        /// Stand einer Installation: Release, Nebeninstallation und die Schritte mit ihrem Ergebnis.
        /// </summary>
        public class InstallationProgress
        {
            /// <summary>
            /// Public read/write properties so XmlSerializer can write and read the type; the
            /// actions are serialized as part of it.
            /// </summary>
            public string ReleaseName { get; set; }
            public string ReleaseFolder { get; set; }
            public string ReleaseNameSideInstallation { get; set; }
            public string ReleaseFolderSideInstallation { get; set; }
            public List<InstallAction> Actions { get; set; }
            public string ErrorMessage { get; set; }
        }

        private void SaveProgress()
        {
            try
            {
                var progress = new InstallationProgress
                {
                    ReleaseName = ReleaseName, ReleaseFolder = ReleaseFolder, ReleaseNameSideInstallation = ReleaseNameSideInstallation,
                    ReleaseFolderSideInstallation = ReleaseFolderSideInstallation, Actions = Actionlist, ErrorMessage = ErrorMessage
                };
                // The file is overwritten on every save. A failure to write is only logged and
                // never stops the run.
                using (var writer = new StreamWriter(GetProgressFile()))
                    new XmlSerializer(typeof(InstallationProgress)).Serialize(writer, progress);
            }
            catch (Exception ex)
            {
                Logging.Default.Warning("InstallationMonitor progress: " + ex.Message);
            }
        }

        private static InstallationProgress LoadProgress()
        {
            var file = GetProgressFile();
            // A missing, unreadable or malformed file gives null, which callers treat as no saved
            // state.
            if (!File.Exists(file))
                return null;
            try
            {
                using (var reader = new StreamReader(file))
                    return (InstallationProgress)new XmlSerializer(typeof(InstallationProgress)).Deserialize(reader);
            }
            catch (Exception ex)
            {
                Logging.Default.Warning("InstallationMonitor progress: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Übernimmt den gespeicherten Stand der letzten Installation; die nicht erledigten Schritte laufen
        /// beim nächsten Start erneut. false ohne lesbare Datei.
        /// </summary>
        public bool ReadPreviousInstallationProgress()
        {
            var progress = LoadProgress();
            // Returns false and leaves the form unchanged when there is no saved list or it is
            // empty.
            if (progress?.Actions == null || progress.Actions.Count == 0)
                return false;
            ReleaseName = progress.ReleaseName;
            ReleaseFolder = progress.ReleaseFolder;
            ReleaseNameSideInstallation = progress.ReleaseNameSideInstallation;
            ReleaseFolderSideInstallation = progress.ReleaseFolderSideInstallation;
            Actionlist = progress.Actions;
            // Failed and canceled steps are reset to None so the next run executes them again. Ok
            // steps stay Ok and are skipped.
            foreach (var action in Actionlist.Where(a => a.Result != ActionResult.Ok))
                action.Result = ActionResult.None;
            return true;
        }

        #endregion

        #region Schritte

        private static string GetResultText(ActionResult result)
        {
            switch (result)
            {
                case ActionResult.Ok: return "OK";
                case ActionResult.Failed: return "Fehlgeschlagen";
                case ActionResult.Canceled: return "Abgebrochen";
                // None, and any value not listed, show an empty result cell.
                default: return string.Empty;
            }
        }

        private string GetActionText(InstallAction action)
        {
            switch (action.Type)
            {
                case ActionType.PatchCheck: return "Patches prüfen";
                case ActionType.CheckRelease: return "Installation prüfen";
                case ActionType.PatchInstallation: return "Patches installieren";
                case ActionType.DownloadRelease: return "Release herunterladen: " + ReleaseName;
                case ActionType.UnpackRelease: return "Release entpacken: " + ReleaseName;
                case ActionType.CopyRelease: return "Release kopieren: " + ReleaseName;
                case ActionType.RegisterRelease: return "Release registrieren und aktivieren: " + ReleaseName;
                case ActionType.DownloadGermanHelp:
                case ActionType.DownloadEnglishHelp:
                case ActionType.DownloadGermanHelpFull:
                case ActionType.DownloadEnglishHelpFull: return "Hilfe herunterladen";
                case ActionType.UnpackGermanHelp:
                case ActionType.UnpackEnglishHelp:
                case ActionType.UnpackGermanHelpFull:
                case ActionType.UnpackEnglishHelpFull: return "Hilfe entpacken";
                case ActionType.CopyHelpFiles: return "Hilfe kopieren";
                case ActionType.PrepareComponents: return "Komponenten vorbereiten";
                case ActionType.InstallComponents: return "Komponenten installieren";
                case ActionType.CheckDatabases: return "Datenbanken prüfen";
                case ActionType.UnregisterActiveRelease: return "Aktive Release abmelden";
                case ActionType.ClearReleaseCacheFolder: return "Zwischenspeicher der Release leeren";
                case ActionType.ReinstallZenneliaBase: return "Zennelia Software neu installieren";
                case ActionType.SetHklm: return "Einstellung für alle Benutzer speichern";
                case ActionType.DownloadReleaseSideInstallation: return "Nebeninstallation herunterladen: " + ReleaseNameSideInstallation;
                case ActionType.UnpackReleaseSideInstallation: return "Nebeninstallation entpacken: " + ReleaseNameSideInstallation;
                case ActionType.CopyReleaseSideInstallation: return "Nebeninstallation kopieren: " + ReleaseNameSideInstallation;
                case ActionType.AddBetaSideInstallation:
                case ActionType.AddSideInstallation: return "Nebeninstallation eintragen: " + ReleaseNameSideInstallation;
                case ActionType.UnregisterActiveReleaseSideInstallation: return "Aktive Nebeninstallation abmelden";
                case ActionType.RegisterReleaseSideInstallation: return "Nebeninstallation registrieren: " + ReleaseNameSideInstallation;
                case ActionType.DownloadDcFoundation: return "DC-Grundbaustatik herunterladen";
                case ActionType.DownloadDcSoil: return "DC-Bodenmechanik herunterladen";
                case ActionType.InstallDcFoundation: return "DC-Grundbaustatik installieren";
                case ActionType.InstallDcSoil: return "DC-Bodenmechanik installieren";
                case ActionType.ActivateSideReleaseAsRelease: return "Nebeninstallation als Release aktivieren: " + ReleaseNameSideInstallation;
                // Types without their own text show the enum name.
                default: return action.Type.ToString();
            }
        }

        /// <summary>
        /// Schritte, die außerhalb des Admin-Programms an dieses gehen.
        /// </summary>
        private static bool NeedsAdmin(ActionType type)
        {
            // Downloads, unpacking, checks, patches, cache clearing and component preparation run
            // in the current process; only the types listed here are handed over.
            switch (type)
            {
                case ActionType.CopyRelease:
                case ActionType.CopyReleaseSideInstallation:
                case ActionType.CopyHelpFiles:
                case ActionType.RegisterRelease:
                case ActionType.RegisterReleaseSideInstallation:
                case ActionType.UnregisterActiveRelease:
                case ActionType.UnregisterActiveReleaseSideInstallation:
                case ActionType.InstallComponents:
                case ActionType.SetHklm:
                case ActionType.InstallDcFoundation:
                case ActionType.InstallDcSoil:
                case ActionType.ReinstallZenneliaBase:
                case ActionType.AddSideInstallation:
                case ActionType.AddBetaSideInstallation:
                case ActionType.ActivateSideReleaseAsRelease:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Always returns false, so steps can write "return ok || Fail(msg)" and the message is
        /// kept only when ok is false.
        /// </summary>
        private bool Fail(string message)
        {
            _stepMessage = message;
            return false;
        }

        private bool ExecuteAction(InstallAction action)
        {
            switch (action.Type)
            {
                case ActionType.PatchCheck:
                    // The return value of PatchAvailable is ignored; this step fails only by
                    // throwing.
                    Patches.PatchAvailable(ReleaseName);
                    return true;
                case ActionType.CheckRelease:
                    return CheckRelease();
                case ActionType.PatchInstallation:
                    return InstallPatches();
                case ActionType.DownloadRelease:
                    return DownloadRelease(ReleaseName);
                case ActionType.DownloadReleaseSideInstallation:
                    return DownloadRelease(ReleaseNameSideInstallation);
                case ActionType.UnpackRelease:
                    return UnpackRelease(ReleaseName, true);
                case ActionType.UnpackReleaseSideInstallation:
                    return UnpackRelease(ReleaseNameSideInstallation, false);
                case ActionType.CopyRelease:
                    return CopyRelease(ReleaseName, ReleaseFolder);
                case ActionType.CopyReleaseSideInstallation:
                    return CopyRelease(ReleaseNameSideInstallation, ReleaseFolderSideInstallation);
                case ActionType.RegisterRelease:
                    return Register(ReleaseName, ReleaseFolder, false, true);
                case ActionType.RegisterReleaseSideInstallation:
                    return Register(ReleaseNameSideInstallation, ReleaseFolderSideInstallation, true, true);
                case ActionType.UnregisterActiveRelease:
                    return UnregisterActiveRelease();
                case ActionType.UnregisterActiveReleaseSideInstallation:
                    return UnregisterActiveSideInstallations();
                case ActionType.DownloadGermanHelp:
                    return DownloadHelp("Help_DEU.z");
                case ActionType.DownloadEnglishHelp:
                    return DownloadHelp("Help_ENG.z");
                case ActionType.DownloadGermanHelpFull:
                    return DownloadHelp("HelpFull_DEU.z");
                case ActionType.DownloadEnglishHelpFull:
                    return DownloadHelp("HelpFull_ENG.z");
                case ActionType.UnpackGermanHelp:
                    return UnpackHelp("Help_DEU.z");
                case ActionType.UnpackEnglishHelp:
                    return UnpackHelp("Help_ENG.z");
                case ActionType.UnpackGermanHelpFull:
                    return UnpackHelp("HelpFull_DEU.z");
                case ActionType.UnpackEnglishHelpFull:
                    return UnpackHelp("HelpFull_ENG.z");
                case ActionType.CopyHelpFiles:
                    return CopyHelpFiles();
                case ActionType.PrepareComponents:
                    new RuntimeComponents(ReleaseName, ReleaseFolder).CheckComponents(null, false);
                    return true;
                case ActionType.InstallComponents:
                    // The check runs on the same instance just before DoInstallation.
                    var components = new RuntimeComponents(ReleaseName, ReleaseFolder);
                    components.CheckComponents(null, false);
                    return components.DoInstallation(true, Autoexec) || Fail("Komponenten nicht vollständig installiert");
                case ActionType.CheckDatabases:
                    // Database steps report success unless they throw.
                    XmlFunctions.CheckDatabaseList(Path.Combine(Settings.GetZenneliaRootPathLm(), FolderDatabases));
                    XmlFunctions.CheckDatabaseVersionsWithDownload(null);
                    return true;
                case ActionType.ClearReleaseCacheFolder:
                    var cacheFolder = Directories.GetInstallationCacheFolder(ReleaseName);
                    // On failure, the folder path itself becomes the message.
                    return Directories.DeleteDirectory(cacheFolder) || Fail(cacheFolder);
                case ActionType.ReinstallZenneliaBase:
                    return ReinstallZenneliaBase();
                case ActionType.SetHklm:
                    return SetHklm(action.Data);
                case ActionType.AddSideInstallation:
                case ActionType.AddBetaSideInstallation:
                    if (string.IsNullOrEmpty(ReleaseNameSideInstallation))
                        return Fail("Keine Nebeninstallation angegeben");
                    Zennelia.SideInstallation.AddSideInstallation(ReleaseName, ReleaseNameSideInstallation);
                    return true;
                case ActionType.ActivateSideReleaseAsRelease:
                    if (!Directory.Exists(ReleaseFolderSideInstallation))
                        return Fail(string.Format(Properties.Resources.DirectoryNotFound, ReleaseFolderSideInstallation));
                    new RegisterRelease(ReleaseNameSideInstallation, ReleaseFolderSideInstallation).ActivateRelease(Directories.GetInstallationPath());
                    return true;
                case ActionType.DownloadDcFoundation:
                    return DownloadDc("DC-Grundbaustatik.msi");
                case ActionType.DownloadDcSoil:
                    return DownloadDc("DC-Bodenmechanik.msi");
                case ActionType.InstallDcFoundation:
                case ActionType.InstallDcSoil:
                    // On failure, the message is just "msiexec".
                    return UpdateFunctions.InstallDC(action.Type) || Fail("msiexec");
                default:
                    return Fail("Unbekannter Schritt " + action.Type);
            }
        }

        private bool Download(string address, string localFile)
        {
            SetStatus(Properties.Resources.Loads + " " + Path.GetFileName(localFile));
            // The download's percentage drives the step bar directly on a scale of 0..100.
            var ok = DownloadFunctions.FileDownload(address, localFile, true, true,
                (sender, e) => SetStepProgress(e.ProgressPercentage, 100));
            return ok || Fail("Download fehlgeschlagen: " + address);
        }

        /// <summary>
        /// "&lt;Release&gt;.z" mit den Sprachdateien "-DEU.z" und "-ENG.z" von der Downloadadresse in den Downloadordner.
        /// </summary>
        private bool DownloadRelease(string releaseName)
        {
            if (string.IsNullOrEmpty(releaseName))
                return Fail(Properties.Resources.ReleaseInformationNotFound);
            var address = DownloadFunctions.GetDownLoadAddress();
            foreach (var fileName in GetReleaseArchives(releaseName))
            {
                // The step stops at the first failed archive. For example, a failed "-ENG.z" fails
                // the step after the first two archives were already downloaded.
                if (!Download(Common.WebAddressCombine(address, fileName), Path.Combine(Directories.GetInstallationCacheDownloadFolder(), fileName)))
                    return false;
            }
            return true;
        }

        private static string[] GetReleaseArchives(string releaseName)
        {
            return new[] { releaseName + ".z", releaseName + "-DEU.z", releaseName + "-ENG.z" };
        }

        /// <summary>
        /// Entpackt die Release und ihre Sprachdateien in ihren Ordner im Downloadordner; für die Hauptrelease
        /// werden die CRC-Werte geschrieben.
        /// </summary>
        private bool UnpackRelease(string releaseName, bool writeCrcValues)
        {
            var folder = Directories.GetInstallationCacheFolder(releaseName);
            // The release's cache folder is deleted first so nothing from an earlier unpack
            // remains. Archive 0 is unpacked with toExistingFolder false; the language archives (i
            // > 0) with true.
            Directories.DeleteDirectory(folder);
            var archives = GetReleaseArchives(releaseName);
            for (var i = 0; i < archives.Length; i++)
            {
                var file = Path.Combine(Directories.GetInstallationCacheDownloadFolder(), archives[i]);
                if (!Unpack(file, folder, i > 0))
                    return false;
                // CRC values are written only from the main archive, and only when writeCrcValues
                // is set.
                if (i == 0 && writeCrcValues)
                    new Integrity.Checker(releaseName, false, false).WriteCrcValuesByFile(file);
            }
            return true;
        }

        private bool Unpack(string file, string folder, bool toExistingFolder)
        {
            if (!File.Exists(file))
                return Fail("Datei nicht gefunden: " + file);
            SetStatus(Properties.Resources.Unpack + " " + Path.GetFileName(file));
            var zip = new ZipFile(file, toExistingFolder);
            // The step bar counts unpack events against the archive's file count, with at least 1
            // so the bar's maximum stays valid.
            var total = Math.Max(zip.GetFileCount(), 1);
            var count = 0;
            zip.OnUnpackProgress += (sender, e) => SetStepProgress(++count, total);
            return zip.Unzip(folder) || Fail(Properties.Resources.Unpack + " " + file);
        }

        private bool CopyRelease(string releaseName, string releaseFolder)
        {
            if (string.IsNullOrEmpty(releaseFolder))
                return Fail(Properties.Resources.ZenneliaInstallationNotFound);
            new MoveFolder(releaseName, releaseFolder, (sender, e) => SetStatus(e.Message), null, Autoexec).DoCopy(AsAdmin);
            // Success is judged by whether the installation label file exists in the target folder
            // after the copy, not by DoCopy itself.
            return File.Exists(Path.Combine(releaseFolder, Constants.LabelFileInstallation))
                   || Fail(string.Format(Properties.Resources.DirectoryNotFound, releaseFolder));
        }

        /// <summary>
        /// Registriert die Release und aktiviert sie, wie die stille Installation: Anpassungsprogramm
        /// "/registerStart", Registrierung, Aktivierung, Patchstand, "/registerDone", "/sendreleaseinformation",
        /// Bautext-Freischaltung. Eine Nebeninstallation wird nur registriert, regOption false meldet ab.
        /// </summary>
        private bool Register(string releaseName, string releaseFolder, bool sideRelease, bool regOption)
        {
            if (string.IsNullOrEmpty(releaseFolder) || !Directory.Exists(releaseFolder))
                return Fail(string.Format(Properties.Resources.DirectoryNotFound, releaseFolder));
            // Only a main release with regOption true is activated. A side installation, or an
            // unregister (regOption false), returns right after DoRegister, and the
            // "/registerStart" handler is passed only when activating.
            var activate = regOption && !sideRelease;
            var register = new RegisterRelease(releaseName, releaseFolder, (sender, e) => SetStepProgress(e.Percent, 100), null, null,
                activate ? e => Release.InstallationAdaptation("/registerStart", releaseFolder) : (PreRegisterHandler)null, Autoexec)
            {
                RegOption = regOption
            };
            register.DoRegister(true, sideRelease);
            if (!activate)
                return true;
            // After registration the steps run in this order: activate in the installation path,
            // set the qualified name, optimize, "/registerDone", "/sendreleaseinformation", write
            // the licence file, then raise the activated event.
            register.ActivateRelease(Directories.GetInstallationPath());
            Release.SetQualifiedReleaseName(releaseName);
            Release.NGEN_Optimization();
            Release.InstallationAdaptation("/registerDone", releaseFolder);
            Release.InstallationAdaptation("/sendreleaseinformation", releaseFolder);
            Bautext.WriteLicenceFileToProgramDir();
            Release.OnReleaseActivated(false);
            return true;
        }

        private bool UnregisterActiveRelease()
        {
            var folder = Directories.GetInstalledReleaseFolder();
            // When no release is installed there is nothing to unregister, and the step counts as
            // success.
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return true;
            return Register(Release.GetInstalledReleaseName(folder), folder, false, false);
        }

        private bool UnregisterActiveSideInstallations()
        {
            var active = Release.GetInstalledReleaseName();
            if (string.IsNullOrEmpty(active) || !Zennelia.SideInstallation.GetSideInstallationsForReleaseName(active, out var sideInstallations))
                return true;
            foreach (var sideInstallation in sideInstallations)
            {
                var folder = Directories.GetInstallationFolder(sideInstallation);
                // Folders that no longer exist are skipped. The results of Register are ignored,
                // so this step always succeeds unless it throws.
                if (Directory.Exists(folder))
                    Register(sideInstallation, folder, true, false);
            }
            return true;
        }

        private bool InstallPatches()
        {
            var result = Patches.ExecuteInstallation(ReleaseName, LocalServer.IsEnabled());
            // Any result other than Okay fails, with the result's name as the message.
            return result == PatchCheckResult.Okay || Fail(result.ToString());
        }

        private bool CheckRelease()
        {
            var checker = new Integrity.Checker(ReleaseName);
            if (!checker.TryCheckValidityForActiveRelease(out var result))
                return Fail(Properties.Resources.ZenneliaInstallationNotFound);
            return result.ValidityResult == Integrity.ValidityResult.Valid
                   || Fail(checker.GetInvalidIntegrityCheckMessage(result.InvalidityResults));
        }

        /// <summary>
        /// Hilfedateien liegen bei der Release auf der Downloadadresse: "&lt;Release&gt;/Help_DEU.z" usw.
        /// </summary>
        private bool DownloadHelp(string fileName)
        {
            var address = Common.WebAddressCombine(DownloadFunctions.GetDownLoadAddress(), ReleaseName, fileName);
            // The local copy gets the release as a prefix, for example "<release>-Help_DEU.z".
            // UnpackHelp reads the same name.
            return Download(address, Path.Combine(Directories.GetInstallationCacheDownloadFolder(), ReleaseName + "-" + fileName));
        }

        private bool UnpackHelp(string fileName)
        {
            var file = Path.Combine(Directories.GetInstallationCacheDownloadFolder(), ReleaseName + "-" + fileName);
            // Unpacks into the release cache folder with toExistingFolder false, without deleting
            // that folder first.
            return Unpack(file, Directories.GetInstallationCacheFolder(ReleaseName), false);
        }

        private bool CopyHelpFiles()
        {
            if (!Directory.Exists(ReleaseFolder))
                return Fail(string.Format(Properties.Resources.DirectoryNotFound, ReleaseFolder));
            new MoveFolder(ReleaseName, ReleaseFolder, (sender, e) => SetStatus(e.Message), null, Autoexec, true).DoCopy(AsAdmin);
            return true;
        }

        /// <summary>
        /// DC-Installationsdatei von "&lt;Downloadadresse&gt;/&lt;Release ohne -x86&gt;/" in den Zennelia-Cache, wo die Installation sie sucht.
        /// </summary>
        private bool DownloadDc(string fileName)
        {
            // Falls back to the installed release name, then to an empty string. Any "-x86" is
            // removed, so "R-x86" uses the folder "R".
            var release = (ReleaseName ?? Release.GetInstalledReleaseName() ?? string.Empty).Replace("-x86", "");
            var address = Common.WebAddressCombine(DownloadFunctions.GetDownLoadAddress(), release, fileName);
            return Download(address, Path.Combine(Directories.GetZenneliaCachePath(), fileName));
        }

        private bool ReinstallZenneliaBase()
        {
            // The status starts as ErrorMessage. If OnFsoCheckCompleted has not been raised by the
            // time InstallAndUpdateFso returns, the step fails with a null message.
            var status = InstallationStatus.ErrorMessage;
            string message = null;
            var update = new UpdateFunctions();
            update.OnFsoCheckCompleted += (sender, e) =>
            {
                status = e.FSNStatus;
                message = e.Message;
            };
            update.InstallAndUpdateFso(ReleaseName);
            return (status != InstallationStatus.ErrorMessage && status != InstallationStatus.MsiNotFound) || Fail(message);
        }

        /// <summary>
        /// Data = "Schlüssel%Wertname%Wert" (Constants.AlternateSeparator), geschrieben unter HKLM.
        /// </summary>
        private bool SetHklm(string data)
        {
            // The data is split into at most three parts, so the value may itself contain the
            // separator: "K%N%a%b" gives key K, name N and value "a%b". Key and name must be
            // non-empty; the value may be empty.
            var parts = (data ?? string.Empty).Split(new[] { Constants.AlternateSeparator }, 3);
            if (parts.Length != 3 || string.IsNullOrEmpty(parts[0]) || string.IsNullOrEmpty(parts[1]))
                return Fail("HKLM: " + data);
            return Functions.SetRegValue(parts[0], parts[1], RegistryHive.LocalMachine, parts[2], false) || Fail("HKLM: " + data);
        }

        #endregion
    }
}
