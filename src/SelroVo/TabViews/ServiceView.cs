/*
 * Hosts a service panel where four category buttons each swap in a list of clickable link labels,
 * and every label runs one maintenance, installation or patch action through a single dispatcher.
 * Clicking a category disposes the current labels and rebuilds the list, then restyles the buttons
 * as a separate step. Most actions open a modal dialog, launch the admin program with a
 * command-line flag, or run work on a background thread. Background work always returns to the UI
 * thread through Invoke before touching controls. Results are appended as time-stamped lines to a
 * read-only message box, and a shared loading overlay covers long-running external processes and
 * the report upload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zennelia.Webservice.Controller;
using Zennelia.Webservice.Controller.Clients;
using Zennelia.Webservice.Controller.Helper;
using SelroVo;
using SelroVo.Admin;
using SelroVo.Controls;
using SelroVo.Dialogs;
using SelroVo.Helper;
using SelroVo.Installation;
using SelroVo.Integrity;
using SelroVo.Integrity.Cryptography;
using SelroVo.IO;
using SelroVo.Models;
using SelroVo.Net;

namespace SelroVo.TabViews
{
    /// <summary>
    /// User control shown inside a tab page. Several commands cast Parent to TabPage and that
    /// page's Parent to TabControl, so those commands work only when this control sits directly in
    /// a TabPage of a TabControl.
    /// </summary>
    public class ServiceView : UserControl, IZenneliaUserControl
    {
        #region Enums
        /// <summary>
        /// Selects which group of link labels SetCategoryVisible builds and which button
        /// SetCategorySelected highlights.
        /// </summary>
        private enum Category
        {
            Patches,
            Installation,
            Maintenance,
            StaticsToGo
        }
        /// <summary>
        /// Identifies each action for ExecuteCommand. The Add*Functions methods pair one label text
        /// with one value, and the switch in ExecuteCommand maps each value to its handler.
        /// </summary>
        public enum FunctionIndex
        {
            DeleteConfigurationFiles,
            ClearZenneliaCacheFolder,
            ProxySettings,
            Licenses,
            Databases,
            SearchProjects,
            SetLocalDownloadFolder,
            LicenseManager,
            ZenneliaDataOverview,
            PatchCheck,
            DefaultValuesInstallation,
            InstallSyncService,
            ShowStaticsToGoLoginData,
            ShowPatches,
            UpdateFSO,
            ReInstallPatches,
            InstallEdocWithZenneliaPDF,
            InstallFRILOPDFOnly,
            CheckIntegrity,
            InstallAndroidApp,
            SaveLayoutFolderToLocalMachine,
            InstallIPadApp,
            ShowZenneliaID,
            DatabaseAdministration,
            InstallFiles,
            BackupStick,
            StartTeamViewer,
            DownloadDemoProjects,
            ClearTempFolder,
            CreateReport,
            SetWindowsServiceCreds,
            RemoveFRILOPDF,
            AddFRILOPDFOnly,
            CheckFRILOPDFOnly,
            ViewLicensingLogs,
            DownloadHelpActiveRelease,
            WindowsDefenderExclusion
        }
        #endregion

        /// <summary>
        /// Designer container released in Dispose. The dynamically created labels are not added to
        /// it; SetCategoryVisible disposes them when a category is rebuilt.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Read-only log that AddMessage appends to; it is only touched on the UI thread.
        /// </summary>
        private TextBox _tbMessages;
        private Panel _panelMessages;
        private Panel _panelCategories;
        /// <summary>
        /// Overlay shared by the long-running actions. Each action sets Loading, LoadingText and
        /// Visible before starting its work and clears Loading and Visible in its continuation.
        /// </summary>
        private LoadingWindow _loadingWindow;
        private Panel panelButtons;
        private TableLayoutPanel tableLayoutPanel1;
        private Button _btnStaticsToGo;
        private Button _btnMaintainance;
        private Button _btnInstallation;
        private Button _btnPatches;
        /// <summary>
        /// Holds the link labels for the current category; its contents are disposed and replaced
        /// on every category switch.
        /// </summary>
        private FlowLayoutPanel _panelControls;

        #region Constructor, Windows Form Designer
        public ServiceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the Patches labels on first display. The Patches button already looks selected
        /// from the designer styling, so SetCategorySelected is not called here.
        /// </summary>
        private void UcService_Load(object sender, EventArgs e)
        {
            SetCategoryVisible(Category.Patches);
            // AutoScroll is switched off while the horizontal scrollbar is disabled, hidden and
            // given a maximum of zero, then switched back on. This lets the panel scroll
            // vertically through long label lists without a sideways bar.
            _panelControls.AutoScroll = false;
            _panelControls.HorizontalScroll.Enabled = false;
            _panelControls.HorizontalScroll.Visible = false;
            _panelControls.HorizontalScroll.Maximum = 0;
            _panelControls.AutoScroll = true;
        }

        /// <summary>
        /// Releases the designer components, then lets the base control dispose its child controls,
        /// including any labels still in the panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout. Sizes, positions and texts come from the resource file
        /// through ApplyResources, and the four category buttons sit in rows 0 to 3 of the table
        /// layout. The Patches button starts styled as selected, with a white background and dark
        /// orange text. Also wires the button Click handlers and the Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ServiceView));
            _tbMessages = new TextBox();
            _panelMessages = new Panel();
            _panelCategories = new Panel();
            _loadingWindow = new LoadingWindow();
            _panelControls = new FlowLayoutPanel();
            panelButtons = new Panel();
            tableLayoutPanel1 = new TableLayoutPanel();
            _btnStaticsToGo = new Button();
            _btnMaintainance = new Button();
            _btnInstallation = new Button();
            _btnPatches = new Button();
            _panelMessages.SuspendLayout();
            _panelCategories.SuspendLayout();
            panelButtons.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            //
            // _tbMessages
            //
            _tbMessages.BackColor = Color.White;
            resources.ApplyResources(_tbMessages, "_tbMessages");
            _tbMessages.Name = "_tbMessages";
            _tbMessages.ReadOnly = true;
            //
            // _panelMessages
            //
            resources.ApplyResources(_panelMessages, "_panelMessages");
            _panelMessages.Controls.Add(_tbMessages);
            _panelMessages.Name = "_panelMessages";
            //
            // _panelCategories
            //
            resources.ApplyResources(_panelCategories, "_panelCategories");
            _panelCategories.Controls.Add(_loadingWindow);
            _panelCategories.Controls.Add(_panelControls);
            _panelCategories.Name = "_panelCategories";
            //
            // _loadingWindow
            //
            _loadingWindow.BackColor = Color.White;
            _loadingWindow.BorderStyle = BorderStyle.FixedSingle;
            _loadingWindow.Loading = true;
            _loadingWindow.LoadingText = "";
            resources.ApplyResources(_loadingWindow, "_loadingWindow");
            _loadingWindow.Name = "_loadingWindow";
            //
            // _panelControls
            //
            resources.ApplyResources(_panelControls, "_panelControls");
            _panelControls.Name = "_panelControls";
            //
            // panelButtons
            //
            resources.ApplyResources(panelButtons, "panelButtons");
            panelButtons.BackColor = Color.WhiteSmoke;
            panelButtons.Controls.Add(tableLayoutPanel1);
            panelButtons.Name = "panelButtons";
            //
            // tableLayoutPanel1
            //
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(_btnStaticsToGo, 0, 3);
            tableLayoutPanel1.Controls.Add(_btnMaintainance, 0, 2);
            tableLayoutPanel1.Controls.Add(_btnInstallation, 0, 1);
            tableLayoutPanel1.Controls.Add(_btnPatches, 0, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            //
            // _btnStaticsToGo
            //
            _btnStaticsToGo.BackColor = Color.WhiteSmoke;
            resources.ApplyResources(_btnStaticsToGo, "_btnStaticsToGo");
            _btnStaticsToGo.FlatAppearance.BorderSize = 0;
            _btnStaticsToGo.FlatAppearance.MouseDownBackColor = Color.White;
            _btnStaticsToGo.FlatAppearance.MouseOverBackColor = Color.White;
            _btnStaticsToGo.ForeColor = Color.Black;
            _btnStaticsToGo.Name = "_btnStaticsToGo";
            _btnStaticsToGo.UseVisualStyleBackColor = false;
            _btnStaticsToGo.Click += _btnStaticsToGo_Click;
            //
            // _btnMaintainance
            //
            _btnMaintainance.BackColor = Color.WhiteSmoke;
            resources.ApplyResources(_btnMaintainance, "_btnMaintainance");
            _btnMaintainance.FlatAppearance.BorderSize = 0;
            _btnMaintainance.FlatAppearance.MouseDownBackColor = Color.White;
            _btnMaintainance.FlatAppearance.MouseOverBackColor = Color.White;
            _btnMaintainance.ForeColor = Color.Black;
            _btnMaintainance.Name = "_btnMaintainance";
            _btnMaintainance.UseVisualStyleBackColor = false;
            _btnMaintainance.Click += _btnMaintainance_Click;
            //
            // _btnInstallation
            //
            _btnInstallation.BackColor = Color.WhiteSmoke;
            resources.ApplyResources(_btnInstallation, "_btnInstallation");
            _btnInstallation.FlatAppearance.BorderSize = 0;
            _btnInstallation.FlatAppearance.MouseDownBackColor = Color.White;
            _btnInstallation.FlatAppearance.MouseOverBackColor = Color.White;
            _btnInstallation.ForeColor = Color.Black;
            _btnInstallation.Name = "_btnInstallation";
            _btnInstallation.UseVisualStyleBackColor = false;
            _btnInstallation.Click += btnInstallation_Click;
            //
            // _btnPatches
            //
            _btnPatches.BackColor = Color.White;
            resources.ApplyResources(_btnPatches, "_btnPatches");
            _btnPatches.FlatAppearance.BorderSize = 0;
            _btnPatches.FlatAppearance.MouseDownBackColor = Color.White;
            _btnPatches.FlatAppearance.MouseOverBackColor = Color.White;
            _btnPatches.ForeColor = Color.DarkOrange;
            _btnPatches.Name = "_btnPatches";
            _btnPatches.UseVisualStyleBackColor = false;
            _btnPatches.Click += _btnPatches_Click;
            //
            // ServiceView
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(panelButtons);
            Controls.Add(_panelCategories);
            Controls.Add(_panelMessages);
            Name = "ServiceView";
            Load += UcService_Load;
            _panelMessages.ResumeLayout(false);
            _panelMessages.PerformLayout();
            _panelCategories.ResumeLayout(false);
            panelButtons.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Patches category: show the available patches, or reinstall them.
        /// </summary>
        private void AddPatchFunctions()
        {
            AddServiceControl(Properties.Resources.ShowPatchInfo, FunctionIndex.ShowPatches);
            AddServiceControl(Properties.Resources.PatchesReInstall, FunctionIndex.ReInstallPatches);
        }

        /// <summary>
        /// Installation category. The order of calls here is the order in which the labels appear
        /// in the flow panel.
        /// </summary>
        private void AddInstallationFunctions()
        {
            AddServiceControl(Properties.Resources.LocalReleaseFolder, FunctionIndex.SetLocalDownloadFolder);
            AddServiceControl(Properties.Resources.DownloadHelpActiveRelease, FunctionIndex.DownloadHelpActiveRelease);
            AddServiceControl(Properties.Resources.DownloadDemoProjects, FunctionIndex.DownloadDemoProjects);
            AddServiceControl(Properties.Resources.InstallEdocAndZenneliaPDF, FunctionIndex.InstallEdocWithZenneliaPDF);
            AddServiceControl(Properties.Resources.InstallZenneliaPDF, FunctionIndex.InstallFRILOPDFOnly);
            AddServiceControl(Properties.Resources.RemoveZenneliaPDF, FunctionIndex.RemoveFRILOPDF);
            AddServiceControl(Properties.Resources.AddZenneliaPDF, FunctionIndex.AddFRILOPDFOnly);
            AddServiceControl(Properties.Resources.CheckZenneliaPDF, FunctionIndex.CheckFRILOPDFOnly);
            AddServiceControl(Properties.Resources.BackupStick, FunctionIndex.BackupStick);
        }

        /// <summary>
        /// Maintenance category, built in the same way, with one label per call in display order.
        /// </summary>
        private void AddMaintenanceFunctions()
        {
            AddServiceControl(Properties.Resources.DeleteZenneliaCfgFiles, FunctionIndex.DeleteConfigurationFiles);
            AddServiceControl(Properties.Resources.WindowsDefenderExclusion, FunctionIndex.WindowsDefenderExclusion);
            AddServiceControl(Properties.Resources.ViewLicensingLogs, FunctionIndex.ViewLicensingLogs);
            AddServiceControl(Properties.Resources.DatabaseFoldersAdministration, FunctionIndex.DatabaseAdministration);
            AddServiceControl(Properties.Resources.ProxySettings, FunctionIndex.ProxySettings);
            AddServiceControl(Properties.Resources.CheckIntegrity, FunctionIndex.CheckIntegrity);
            AddServiceControl(Properties.Resources.InstallFiles, FunctionIndex.InstallFiles);
            AddServiceControl(Properties.Resources.SearchProjects, FunctionIndex.SearchProjects);
            AddServiceControl(Properties.Resources.SaveLayoutFolderToLocalMachine, FunctionIndex.SaveLayoutFolderToLocalMachine);
            AddServiceControl(Properties.Resources.ClearZenneliaCache, FunctionIndex.ClearZenneliaCacheFolder);
            AddServiceControl(Properties.Resources.CleanZenneliaTempDir, FunctionIndex.ClearTempFolder);
            AddServiceControl(Properties.Resources.CreateReport, FunctionIndex.CreateReport);
            // This label text is a literal rather than a resource string, so it is the same in
            // every UI language.
            AddServiceControl("ZENNELIA ID", FunctionIndex.ShowZenneliaID);
        }

        /// <summary>
        /// Labels for the StaticsToGo category.
        /// </summary>
        private void AddStaticsToGo()
        {
            AddServiceControl(Properties.Resources.InstallSyncService, FunctionIndex.InstallSyncService);
            AddServiceControl(Properties.Resources.ShowStaticsToGoLoginData, FunctionIndex.ShowStaticsToGoLoginData);
            AddServiceControl(Properties.Resources.SetServicePassword, FunctionIndex.SetWindowsServiceCreds);
        }

        /// <summary>
        /// Creates one link label for an action and appends it to the flow panel, so labels appear
        /// in call order.
        /// </summary>
        private void AddServiceControl(string text, FunctionIndex function)
        {
            // Each label gets its own 10-point Font built from this control's font family.
            // SetCategoryVisible disposes that font together with the label, so it must not be
            // shared with other controls.
            LinkLabel label = new LinkLabel()
            {
                Text = text,
                AutoSize = true,
                LinkBehavior = LinkBehavior.NeverUnderline,
                VisitedLinkColor = Constants.ZenneliaDarkBlue,
                ActiveLinkColor = Constants.ZenneliaOrange,
                LinkColor = Color.Black,
                ForeColor = Color.Black,
                Margin = new Padding(0, 0, 0, 2),
                Font = new Font(Font.FontFamily, 10F)
            };
            // The closure captures this call's function value, so each label dispatches its own
            // action. Click fires on any click on the label, not only on link text.
            label.Click += (sender, args) => ExecuteCommand(function);
            // Hover feedback: pressing or entering turns the text orange, and releasing or leaving
            // restores black. After a click, the label therefore turns black again even while the
            // pointer is still over it.
            label.MouseDown += (sender, args) =>
            {
                label.LinkColor = Constants.ZenneliaOrange;
                label.ForeColor = Constants.ZenneliaOrange;
            };
            label.MouseEnter += (sender, args) =>
            {
                label.LinkColor = Constants.ZenneliaOrange;
                label.ForeColor = Constants.ZenneliaOrange;
            };
            label.MouseLeave += (sender, args) =>
            {
                label.LinkColor = Color.Black;
                label.ForeColor = Color.Black;
            };
            label.MouseUp += (sender, args) =>
            {
                label.LinkColor = Color.Black;
                label.ForeColor = Color.Black;
            };

            _panelControls.Controls.Add(label);
        }

        /// <summary>
        /// Central dispatcher for all labels. Each case either opens a modal dialog on the UI
        /// thread, starts the admin program, or starts background work whose continuation goes back
        /// through Invoke before calling AddMessage.
        /// </summary>
        private void ExecuteCommand(FunctionIndex commandObject)
        {
            switch (commandObject)
            {
                case FunctionIndex.BackupStick:
                    BackupRelease();
                    break;
                case FunctionIndex.StartTeamViewer:
                    // Runs on a thread-pool thread, so any dialog it shows does not block this
                    // view.
                    Task.Factory.StartNew(Common.StartTeamViewerWithDialog);
                    break;
                case FunctionIndex.ProxySettings:
                    // Delegates to the admin command runner with the -proxy flag; the other
                    // arguments are passed as null and false.
                    Admin.Commands.Execute(null, null, "-proxy", false);
                    break;
                case FunctionIndex.DatabaseAdministration:
                    DatabaseContent databaseContents = new DatabaseContent();
                    databaseContents.ShowDialog(this);
                    break;
                case FunctionIndex.ViewLicensingLogs:
                    // The logs folder is a fixed subfolder of the local application data folder.
                    // If it does not exist, a message is shown and nothing is opened.
                    string logsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "ZENNELIA_Software_GmbH", "Zennelia.Licensing");
                    if (!Directory.Exists(logsPath))
                    {
                        MessageBox.Show(Properties.Resources.NoLogsAvailable);
                        return;
                    }
                    StartForm.Open(logsPath);
                    break;
                case FunctionIndex.DeleteConfigurationFiles:
                    ZenneliaCFGFiles zenneliaCFGFiles = new ZenneliaCFGFiles();
                    zenneliaCFGFiles.ShowDialog(this);
                    break;
                case FunctionIndex.ClearZenneliaCacheFolder:
                    // The clearing runs on the thread pool. The continuation also runs off the UI
                    // thread, so it marshals AddMessage through Invoke.
                    Task.Factory.StartNew(Directories.ClearZenneliaCacheFolder).ContinueWith(x =>
                    {
                        Invoke(new Action(() => AddMessage(Properties.Resources.DirectoryCleaned)));
                    });
                    break;
                case FunctionIndex.ClearTempFolder:
                    // The clearing function receives this control and returns a bool: true logs
                    // the folder as cleaned, false as canceled. Reading x.Result rethrows any
                    // exception from the clearing, wrapped in an AggregateException.
                    Task.Factory.StartNew(() => Directories.ClearZenneliaTempFolder(this)).ContinueWith(x =>
                    {
                        Invoke(new Action(() => AddMessage(x.Result ? Properties.Resources.DirectoryCleaned : Properties.Resources.OperationCanceled)));
                    });
                    break;
                case FunctionIndex.Databases:
                    // Switches the hosting TabControl to the page whose Name is exactly
                    // "database". The two casts fail unless this control sits directly in a
                    // TabPage of a TabControl.
                    var tabs = (TabControl)((TabPage)Parent).Parent;
                    tabs.SelectedTab = GetTabpageFromName(tabs, "database");
                    break;
                case FunctionIndex.Licenses:
                    var tabs1 = (TabControl)((TabPage)Parent).Parent;
                    tabs1.SelectedTab = GetTabpageFromName(tabs1, "license");
                    break;
                case FunctionIndex.LicenseManager:
                    LicenseFunctions.StartLicenseManagement(this);
                    break;
                case FunctionIndex.SetLocalDownloadFolder:
                    LocalInstallationServer localInstallationServer = new LocalInstallationServer();
                    localInstallationServer.ShowDialog(this);
                    break;
                case FunctionIndex.SearchProjects:
                    SearchProjects searchProjects = new SearchProjects();
                    searchProjects.ShowDialog(this);
                    break;
                case FunctionIndex.ZenneliaDataOverview:
                    var tabs0 = (TabControl)((TabPage)Parent).Parent;
                    tabs0.SelectedTab = GetTabpageFromName(tabs0, "overview");
                    break;
                case FunctionIndex.PatchCheck:
                    // The log handlers are subscribed before PatchAvailable is called, so any
                    // progress raised during that call reaches the message box.
                    AddMessage("Patch Check gestartet");
                    Patches.OnPatchProgress += PatchProgress;
                    Patches.OnPatchCompleted += PatchCompleted;
                    Patches.PatchAvailable(Release.GetInstalledReleaseName());
                    break;
                case FunctionIndex.DefaultValuesInstallation:
                    InstallationDefaults installationDefaults = new InstallationDefaults();
                    installationDefaults.ShowDialog(this);
                    break;
                case FunctionIndex.DownloadDemoProjects:
                    DownloadDemoProjects();
                    break;
                case FunctionIndex.DownloadHelpActiveRelease:
                    DownloadHelpFiles();
                    break;
                case FunctionIndex.InstallAndroidApp:
                    StartForm.Open("https://play.google.com/store/apps/details?id=eu.zennelia.statictogo&hl=de");
                    break;
                case FunctionIndex.InstallIPadApp:
                    StartForm.Open("https://itunes.apple.com/de/app/static-to-go/id487130077?mt=8");
                    break;
                case FunctionIndex.InstallSyncService:
                    // The installer file name is passed inside the flag string to the admin
                    // command runner.
                    Admin.Commands.Execute(null, null, "-syncservice ZenneliaSyncService.msi", false);
                    break;
                case FunctionIndex.ShowStaticsToGoLoginData:
                    ShowStaticsToGoLoginData();
                    break;
                case FunctionIndex.ShowPatches:
                    // Lists the patches for the installed release; the last argument is passed as
                    // false.
                    Patches.ShowAvailable(this, Release.GetInstalledReleaseName(), false);
                    break;
                case FunctionIndex.UpdateFSO:
                    UpdateFSOWithCurrentUserVersion();
                    break;
                case FunctionIndex.ReInstallPatches:
                    ReInstallPatches();
                    break;
                case FunctionIndex.InstallEdocWithZenneliaPDF:
                    InstallEdocWithZenneliaPDF();
                    break;
                case FunctionIndex.InstallFRILOPDFOnly:
                    InstallFRILOPDFOnly();
                    break;
                case FunctionIndex.RemoveFRILOPDF:
                    RemoveFRILOPDF();
                    break;
                case FunctionIndex.AddFRILOPDFOnly:
                    AddFRILOPDFOnly();
                    break;
                case FunctionIndex.CheckFRILOPDFOnly:
                    CheckFRILOPDFOnly();
                    break;
                case FunctionIndex.ShowZenneliaID:
                    // Writes this computer's ID into the message log rather than into a dialog.
                    AddMessage(SelroVo.Properties.Resources.ZenneliaIDThisComputer + ": " + LicenseFunctions.GetZenneliaID());
                    break;
                case FunctionIndex.CheckIntegrity:
                    CheckIntegrity();
                    break;
                case FunctionIndex.SaveLayoutFolderToLocalMachine:
                    Admin.Commands.SaveLayoutToHKLM();
                    break;
                case FunctionIndex.InstallFiles:
                    InstallFiles();
                    break;
                case FunctionIndex.CreateReport:
                    CreateReport();
                    break;
                case FunctionIndex.SetWindowsServiceCreds:
                    SetWindowsServiceCreds();
                    break;
                case FunctionIndex.WindowsDefenderExclusion:
                    AddWindowsDefenderExclusion();
                    break;
                default:
                    // Every declared member has a case above, so this branch is reached only for a
                    // value outside the enum, for example an integer cast to FunctionIndex.
                    MessageBox.Show(Properties.Resources.FunctionNotAvailable);
                    break;
            }
        }

        /// <summary>
        /// Runs the admin program with the exclusion flag and two paths, the user path and the temp
        /// path. It waits for the program on a pool thread, then hides the overlay and logs the
        /// result.
        /// </summary>
        private void AddWindowsDefenderExclusion()
        {
            _loadingWindow.Loading = true;
            _loadingWindow.LoadingText = Properties.Resources.AddExclusions;
            _loadingWindow.Visible = true;
            _loadingWindow.Show();
            // Each path is wrapped in double quotes, so a path with spaces reaches the admin
            // program as one argument. For example, C:\Users\A B\Data stays a single argument
            // instead of splitting into two.
            var arguments = $"-windowsdefenderexclusion \"{Zennelia.Environment.UserPathCU}\" \"{Zennelia.Environment.TmpPath}\"";
            var proc = new Process
            {
                StartInfo = { FileName = Admin.Commands.GetAdminProgram(), Arguments = arguments }
            };
            var taskFactory = new TaskFactory();
            // Start and WaitForExit block the pool thread, not the UI thread, so the window stays
            // responsive while the overlay is visible.
            taskFactory.StartNew(() =>
                {
                    proc.Start();
                    proc.WaitForExit();
                })
                .ContinueWith(_ => Invoke(new MethodInvoker(() =>
                {
                    // The continuation runs once the task ends. Inside Invoke on the UI thread,
                    // the overlay is hidden, and ExitCode 0 is logged as success while any other
                    // value is logged as failed.
                    _loadingWindow.Loading = false;
                    _loadingWindow.Visible = false;
                    AddMessage(proc.ExitCode == 0 ? ": Success" : ": Failed");
                })));
        }
        /// <summary>
        /// Follows the same pattern as the other admin-program actions, using the check flag. The
        /// overlay is turned on, the process runs and is awaited on a pool thread, and the result
        /// is logged from the exit code.
        /// </summary>
        private void CheckFRILOPDFOnly()
        {
            var proc = new Process
            {
                StartInfo = { FileName = Admin.Commands.GetAdminProgram(), Arguments = "-checkfrilopdf" }
            };
            _loadingWindow.Loading = true;
            _loadingWindow.LoadingText = Properties.Resources.CheckZenneliaPDF;
            _loadingWindow.Visible = true;
            var taskFactory = new TaskFactory();
            taskFactory.StartNew(() =>
                {
                    proc.Start();
                    proc.WaitForExit();
                })
                .ContinueWith(_ => Invoke(new MethodInvoker(() =>
                {
                    _loadingWindow.Loading = false;
                    _loadingWindow.Visible = false;
                    AddMessage(proc.ExitCode == 0 ? "Success" : "Failed");
                })));
            // The overlay is shown after the task is scheduled. The continuation's Invoke cannot
            // run until this method returns to the message loop, so this Show always happens
            // before the hide.
            _loadingWindow.Show();
        }
        /// <summary>
        /// Same admin-program pattern as above, using the add flag; exit code 0 logs Success.
        /// </summary>
        private void AddFRILOPDFOnly()
        {
            var proc = new Process
            {
                StartInfo = { FileName = Admin.Commands.GetAdminProgram(), Arguments = "-addfrilopdf" }
            };
            _loadingWindow.Loading = true;
            _loadingWindow.LoadingText = Properties.Resources.AddZenneliaPDF;
            _loadingWindow.Visible = true;
            var taskFactory = new TaskFactory();
            taskFactory.StartNew(() =>
                {
                    proc.Start();
                    proc.WaitForExit();
                })
                .ContinueWith(_ => Invoke(new MethodInvoker(() =>
                {
                    _loadingWindow.Loading = false;
                    _loadingWindow.Visible = false;
                    AddMessage(proc.ExitCode == 0 ? "Success" : "Failed");
                })));
            _loadingWindow.Show();
        }
        /// <summary>
        /// Same admin-program pattern as above, using the remove flag; exit code 0 logs Success.
        /// </summary>
        private void RemoveFRILOPDF()
        {
            var proc = new Process
            {
                StartInfo = { FileName = Admin.Commands.GetAdminProgram(), Arguments = "-removefrilopdf" }
            };
            _loadingWindow.Loading = true;
            _loadingWindow.LoadingText = Properties.Resources.RemoveZenneliaPDF;
            _loadingWindow.Visible = true;
            var taskFactory = new TaskFactory();
            taskFactory.StartNew(() =>
                {
                    proc.Start();
                    proc.WaitForExit();
                })
                .ContinueWith(_ => Invoke(new MethodInvoker(() =>
                {
                    _loadingWindow.Loading = false;
                    _loadingWindow.Visible = false;
                    AddMessage(proc.ExitCode == 0 ? "Success" : "Failed");
                })));
            _loadingWindow.Show();
        }
        /// <summary>
        /// Builds an ordered action list for the installation monitor, which downloads the help
        /// package for the installed release and copies the help files into place.
        /// </summary>
        private void DownloadHelpFiles()
        {
            List<InstallAction> serverActions = new List<InstallAction>();
            // Actions run in list order: clear the cache, download, unpack, copy. Unpacking needs
            // the download and copying needs the unpacked files, so this order must be kept.
            serverActions.Add(Release.GetInstallAction(ActionType.ClearReleaseCacheFolder, 0));
            // Picks the German or English full help package from the admin UI language; exactly
            // one download/unpack pair is added.
            if (Localization.IsGermanAdminUI())
            {
                serverActions.Add(Release.GetInstallAction(ActionType.DownloadGermanHelpFull, 0));
                serverActions.Add(Release.GetInstallAction(ActionType.UnpackGermanHelpFull, 0));
            }
            else
            {
                serverActions.Add(Release.GetInstallAction(ActionType.DownloadEnglishHelpFull, 0));
                serverActions.Add(Release.GetInstallAction(ActionType.UnpackEnglishHelpFull, 0));
            }
            serverActions.Add(Release.GetInstallAction(ActionType.CopyHelpFiles, 0));
            InstallationMonitor installationMonitor = new InstallationMonitor();
            installationMonitor.ReleaseName = Release.GetInstalledReleaseName();
            installationMonitor.ReleaseFolder = Directories.GetInstalledReleaseFolder();
            // Autoexec and the action list are set before ShowDialog, which blocks until the
            // monitor window closes.
            installationMonitor.Autoexec = true;
            installationMonitor.Actionlist = serverActions;
            installationMonitor.ShowDialog();
        }
        /// <summary>
        /// Launches the admin program with the service-password flag, without waiting for it or
        /// reporting a result.
        /// </summary>
        private void SetWindowsServiceCreds()
        {
            Process proc = new Process
            {
                StartInfo = { FileName = Admin.Commands.GetAdminProgram(), Arguments = "-setservicepassword" }
            };

            // A Win32Exception from Start, raised when the executable cannot be launched, is
            // caught and nothing is logged.
            try
            {
                proc.Start();
            }
            catch (Win32Exception)
            {

            }
        }
        /// <summary>
        /// Installs the PDF printer through the admin program. Exit code 0 logs the
        /// installed-and-checked message; any other code logs the failure message.
        /// </summary>
        private void InstallFRILOPDFOnly()
        {
            var proc = new Process
            {
                StartInfo = { FileName = Admin.Commands.GetAdminProgram(), Arguments = "-frilopdf" }
            };
            _loadingWindow.Loading = true;
            _loadingWindow.LoadingText = Properties.Resources.InstallZenneliaPDF;
            _loadingWindow.Visible = true;
            var taskFactory = new TaskFactory();
            taskFactory.StartNew(() =>
            {
                proc.Start();
                proc.WaitForExit();
            })
            .ContinueWith(_ => Invoke(new MethodInvoker(() =>
            {
                _loadingWindow.Loading = false;
                _loadingWindow.Visible = false;
                AddMessage(proc.ExitCode == 0 ? Properties.Resources.PDFInstalledAndChecked : Properties.Resources.InstallPDFPrinterFailed);
            })));
            _loadingWindow.Show();
        }
        /// <summary>
        /// Runs the admin program with the -edocinit flag in the same overlay and pool-thread
        /// pattern. Exit code 0 logs the combined success message; anything else logs the failure
        /// message.
        /// </summary>
        private void InstallEdocWithZenneliaPDF()
        {
            var proc = new Process
            {
                StartInfo = { FileName = Admin.Commands.GetAdminProgram(), Arguments = "-edocinit" }
            };
            _loadingWindow.Loading = true;
            _loadingWindow.LoadingText = Properties.Resources.InstallEdocAndZenneliaPDF;
            _loadingWindow.Visible = true;
            var taskFactory = new TaskFactory();
            taskFactory.StartNew(() =>
            {
                proc.Start();
                proc.WaitForExit();
            })
            .ContinueWith(_ => Invoke(new MethodInvoker(() =>
            {
                _loadingWindow.Loading = false;
                _loadingWindow.Visible = false;
                AddMessage(proc.ExitCode == 0 ? Properties.Resources.EdocAndPDFInstalledAndChecked : Properties.Resources.InstallEdocFailed);
            })));
            _loadingWindow.Show();
        }
        /// <summary>
        /// Gathers diagnostic files and system details on a background worker, sends the files
        /// through the report client, and logs whether sending succeeded.
        /// </summary>
        private void CreateReport()
        {
            // Only an explicit Yes continues; No returns before the overlay is shown.
            var dialogResult = MessageBox.Show(Properties.Resources.SendReportConfirmation, Properties.Resources.ZenneliaConfiguration, MessageBoxButtons.YesNo);
            if (dialogResult == DialogResult.No)
            {
                return;
            }
            // DoWork runs on a pool thread and gathers the data, while RunWorkerCompleted reports
            // the outcome. The overlay is turned on before the worker starts.
            var backgroundWorker = new BackgroundWorker();
            _loadingWindow.Loading = true;
            _loadingWindow.LoadingText = "Report wird generiert und an ZENNELIA gesendet.";
            _loadingWindow.Visible = true;

            backgroundWorker.DoWork += (sender, args) =>
            {
                var overview = new StringBuilder();

                // Optional attachment: the file is attached only if it exists, read fully into
                // memory together with its name and path.
                var graphicsInfoFile = Path.Combine(Zennelia.Environment.UserPathCU, "GraphicsInfo.xml");
                var ticketAttachments = new List<AttachmentData>();
                if (File.Exists(graphicsInfoFile))
                {
                    var attachment = new AttachmentData
                    {
                        FileName = Path.GetFileName(graphicsInfoFile),
                        FilePath = graphicsInfoFile,
                        FileData = File.ReadAllBytes(graphicsInfoFile)
                    };
                    ticketAttachments.Add(attachment);
                }
                // The protocol log lives under the common application data folder and is attached
                // under the same rule, only if it exists.
                var protocolFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zennelia2010", ".logs", "protocol.log");
                if (File.Exists(protocolFile))
                {
                    var attachment = new AttachmentData
                    {
                        FileName = Path.GetFileName(protocolFile),
                        FilePath = protocolFile,
                        FileData = File.ReadAllBytes(protocolFile)
                    };
                    ticketAttachments.Add(attachment);
                }

                // Appends system details to the overview text; optional parts are skipped when
                // their value is empty.
                var customerInfo = CustomerData.GetAdditionalCustomerInfo();
                if (!string.IsNullOrEmpty(customerInfo.OperatingSystem))
                {
                    overview.Append(customerInfo.OperatingSystem + " " + (customerInfo.Is64Bit ? "64" : "32") + "Bit");
                }

                var server = CustomerData.GetProvider();
                server += "/" + CustomerData.GetServerName();
                overview.Append(server);

                // A stored setting of 1, which is also the default when unset, appends Nein; any
                // other value appends Ja.
                overview.Append("Softwaremodus: " + (Zennelia.Common.Registry.GetSettings("UseOpenGlHwA", 1) == 1 ? "Nein" : "Ja"));

                if (!string.IsNullOrEmpty(customerInfo.VideoCard))
                {
                    overview.Append("Grafikkarte: " + customerInfo.VideoCard);
                }

                // Queries the SecurityCenter2 WMI namespace on the local machine and joins the
                // display names with comma and space, so two products give "A, B". Any failure of
                // the query is ignored and no antivirus line is added.
                var wmiRoot = "\\\\" + System.Environment.MachineName + "\\root\\SecurityCenter2";
                try
                {
                    var managementObjectSearcher = new ManagementObjectSearcher(wmiRoot, "SELECT * FROM AntivirusProduct");
                    var managementObjectCollection = managementObjectSearcher.Get();
                    var installedVirusScanners = string.Empty;
                    foreach (var managementObject in managementObjectCollection)
                    {
                        if (installedVirusScanners != string.Empty)
                        {
                            installedVirusScanners += ", ";
                        }
                        installedVirusScanners += managementObject["displayName"]?.ToString();
                    }
                    if (!string.IsNullOrEmpty(installedVirusScanners))
                    {
                        overview.Append("Antivirus: " + installedVirusScanners);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

                // default printer
                try
                {
                    // A PrinterSettings created without assigning a printer reports the default
                    // printer's name. Any exception is ignored.
                    var defaultPrinter = new System.Drawing.Printing.PrinterSettings().PrinterName;
                    if (!string.IsNullOrEmpty(defaultPrinter))
                    {
                        overview.Append("Standard Drucker: " + defaultPrinter);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

                // zennelia base path
                overview.Append("ZENNELIA Basis-Pfad: " + (!string.IsNullOrEmpty(Zennelia.Environment.BasePath) ? Zennelia.Environment.BasePath : "nicht gesetzt"));
                // Unset paths are written as a fixed placeholder text rather than left blank.
                overview.Append("ZENNELIA User-Pfad: " + (!string.IsNullOrEmpty(Zennelia.Environment.UserPathCU) ? Zennelia.Environment.UserPathCU : "nicht gesetzt"));
                overview.Append("ZENNELIA TMP-Pfad: " + (!string.IsNullOrEmpty(Zennelia.Environment.TmpPath) ? Zennelia.Environment.TmpPath : "nicht gesetzt"));
                overview.Append("CurrentUICulture: " + System.Threading.Thread.CurrentThread.CurrentUICulture.DisplayName);

                // The event log export needs an existing temp folder to write into, so it is
                // skipped when the temp path is empty or the folder is missing.
                if (!string.IsNullOrEmpty(Zennelia.Environment.TmpPath) && Directory.Exists(Zennelia.Environment.TmpPath))
                {
                    var eventlog = new EventLog("Application");

                    // Keeps Application log entries of type Error generated after midnight of the
                    // current local day. An error at 09:15 today is kept; one at 23:59 yesterday
                    // is not.
                    var eventlogList = (from EventLogEntry c in eventlog.Entries
                                        where c.TimeGenerated > DateTime.Now.Date && c.EntryType == EventLogEntryType.Error
                                        select new
                                        {
                                            c.EntryType,
                                            c.TimeGenerated,
                                            c.Source,
                                            c.Message
                                        }).ToList();
                    var stringBuilder = new StringBuilder();
                    foreach (var x in eventlogList)
                    {
                        // Each entry becomes a day.month.year 24-hour time stamp, then the type
                        // and source in brackets, then the message, followed by a blank line.
                        stringBuilder.AppendLine(x.TimeGenerated.ToString("dd.MM.yyyy HH:mm:ss") + ": [" + x.EntryType + "/" + x.Source + "] " + x.Message);
                        stringBuilder.AppendLine("");
                    }

                    var eventlogFile = Path.Combine(Zennelia.Environment.TmpPath, "EventLog.log");
                    // The file is written even when no errors matched. In that case an empty log
                    // file still exists and is attached.
                    File.WriteAllText(eventlogFile, stringBuilder.ToString());
                    if (File.Exists(eventlogFile))
                    {
                        var attachment = new AttachmentData
                        {
                            FileName = Path.GetFileName(eventlogFile),
                            FilePath = eventlogFile,
                            FileData = File.ReadAllBytes(eventlogFile)
                        };
                        ticketAttachments.Add(attachment);
                    }
                }
                // The report client is obtained by its service type and the collected attachments
                // are sent; its bool return becomes the worker result.
                var client = (TicketReport)Client2Service.GetClient(ClientServiceType.TicketReport);
                args.Result = client.SendFSOreport(ticketAttachments);
            };
            backgroundWorker.RunWorkerCompleted += (sender, args) =>
            {
                Invoke(
                    new MethodInvoker(() =>
                    {
                        // args.Error is checked first, so Result is read only when DoWork finished
                        // without throwing; reading Result after an error would throw. Success
                        // needs both no error and a true result.
                        AddMessage(args.Error == null && (bool)args.Result ? "Report erfolgreich gesendet" : "Report konnte nicht gesendet werden");
                        _loadingWindow.Loading = false;
                        _loadingWindow.Visible = false;
                    }));
            };
            backgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Opens the backup dialog modally and disposes it when it closes.
        /// </summary>
        private void BackupRelease()
        {
            using (var dlg = new BackupInstallationStick())
            {
                dlg.ShowDialog();
            }
        }
        /// <summary>
        /// Copies user-chosen files into the installed release folder and records their CRC32
        /// values in the release's checksum data. Everything runs on the UI thread, so the window
        /// waits during the copies.
        /// </summary>
        private void InstallFiles()
        {
            List<string> filesToInstall;
            using (var openfileDialog = new OpenFileDialog())
            {
                openfileDialog.Multiselect = true;
                if (openfileDialog.ShowDialog() == DialogResult.OK)
                {
                    filesToInstall = openfileDialog.FileNames.ToList();
                    // Cancel or an empty selection returns before anything is copied.
                    if (!filesToInstall.Any())
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            // Maps each file name, without its folder, to its CRC32 text. Only files that were
            // both checksummed and copied are added.
            var crcDict = new Dictionary<string, string>();
            foreach (var extFileToInstall in filesToInstall)
            {
                var fileInfo = new FileInfo(extFileToInstall);
                string crc;
                // A file whose checksum cannot be computed is skipped without a message.
                if (!Crc32.TryGetCrc32ForFile(extFileToInstall, out crc))
                {
                    continue;
                }

                try
                {
                    // Overwrites any existing file of the same name in the release folder.
                    File.Copy(extFileToInstall, Path.Combine(Directories.GetInstalledReleaseFolder(), fileInfo.Name), true);
                    AddMessage("Installiere " + fileInfo.Name);
                    crcDict.Add(fileInfo.Name, crc);
                }
                catch (Exception ex)
                {
                    // A failed copy is logged with the exception text and left out of the CRC map.
                    AddMessage(fileInfo.Name + ": " + ex.Message);
                }
            }
            // The count covers only successful copies. For example, three selected files with one
            // failing copy report 2.
            AddMessage(crcDict.Count + " Dateien erfolgreich nach <" + Directories.GetInstalledReleaseFolder() + "> installiert.");
            var crcReaderWriter = new CrcReaderWriter(Release.GetInstalledReleaseName());
            // Merges the new name-to-checksum pairs into the CRC data of the installed release.
            crcReaderWriter.MergeFiles(crcDict);
        }
        /// <summary>
        /// Runs the validity check for the installed release on a background task while a modal
        /// progress window waits for its verdict.
        /// </summary>
        private void CheckIntegrity()
        {
            var checker = new Checker(Release.GetInstalledReleaseName());
            var progressResultWindow = new ProgressResultWindow();

            // The task is created unstarted, so the continuation can be attached before it runs.
            // Constructor arguments are evaluated left to right, so
            // TryCheckValidityForActiveRelease fills result before result is read into the tuple.
            var task = new Task<Tuple<bool, Result>>(() => new Tuple<bool, Result>(checker.TryCheckValidityForActiveRelease(out Result result), result));
            task.ContinueWith(checkTask =>
            {
                Invoke(new MethodInvoker(() =>
                {
                    string progressInfo;
                    bool isFailure;
                    // Item1 false means the check itself did not succeed, and the invalid message
                    // is shown as a failure. With Item1 true, Valid shows the OK text; any other
                    // result shows a message built from the invalidity results, flagged as a
                    // failure.
                    if (checkTask.Result.Item1)
                    {
                        progressInfo = checkTask.Result.Item2.ValidityResult == ValidityResult.Valid
                            ? Properties.Resources.IntegrityCheckOK
                            : checker.GetInvalidIntegrityCheckMessage(checkTask.Result.Item2.InvalidityResults);
                        isFailure = checkTask.Result.Item2.ValidityResult != ValidityResult.Valid;
                    }
                    else
                    {
                        progressInfo = Properties.Resources.IntegrityCheckInvalid;
                        isFailure = true;
                    }
                    progressResultWindow.SetMessage(progressInfo, isFailure);
                }));
            });
            // Started before ShowDialog, which blocks here. The modal loop still processes the
            // continuation's Invoke, so the open window receives its message.
            task.Start();
            progressResultWindow.ShowDialog(this);
        }
        /// <summary>
        /// Shows the login data dialog modally with this control as owner and disposes it
        /// afterwards.
        /// </summary>
        private void ShowStaticsToGoLoginData()
        {
            using (var staticsToGoLoginData = new StaticsToGoLoginData())
            {
                staticsToGoLoginData.ShowDialog(this);
            }
        }
        /// <summary>
        /// Forces a fresh installation of all patches for the installed release after removing its
        /// cached patch files and its list of installed patch files.
        /// </summary>
        private void ReInstallPatches()
        {
            // Stops unless all relevant processes are closed, checked with the parent form as
            // owner.
            if (!CheckProcess.CheckAllClosedForPatchInstallation(ParentForm))
            {
                return;
            }

            // Refuses while the global patch-check flag is set, so two patch runs do not overlap.
            if (MyGlobals.PatchCheckRunning)
            {
                MessageBox.Show(Properties.Resources.PatchInstallationRunning);
                return;
            }

            // delete cached patch files
            Directories.DeleteDirectory(Path.Combine(Directories.GetZenneliaCachePath(), Release.GetInstalledReleaseName()));
            // delete list of installed patch files from installed release
            Files.DeleteFile(Path.Combine(Directories.GetInstalledReleaseFolder(), "_installedPatchFiles.txt"));

            // The handlers are subscribed on the pool thread before the installation starts and
            // are removed again in ReInstallPatchesCompleted, so each run adds exactly one pair.
            Task.Factory.StartNew(() =>
            {
                Patches.OnPatchProgress += ReInstallPatchesProgress;
                Patches.OnPatchCompleted += ReInstallPatchesCompleted;
                Patches.ExecuteInstallationAsync(Release.GetInstalledReleaseName(), LocalServer.IsEnabled());
            });
        }
        /// <summary>
        /// Appends one time-stamped line. This must run on the UI thread, which is why every
        /// background caller goes through Invoke.
        /// </summary>
        private void AddMessage(string message)
        {
            _tbMessages.AppendText(Common.GetMessageWithTimeStamp(message) + Environment.NewLine);
        }
        /// <summary>
        /// Unsubscribes both reinstall handlers on the UI thread once the run completes, so a later
        /// reinstall does not log each message twice.
        /// </summary>
        private void ReInstallPatchesCompleted(object sender, PatchCompletedEventArgs e)
        {
            Invoke(new MethodInvoker(() =>
            {
                Patches.OnPatchProgress -= ReInstallPatchesProgress;
                Patches.OnPatchCompleted -= ReInstallPatchesCompleted;
                AddMessage(e.Message);
            }));
        }
        /// <summary>
        /// Progress events may arrive off the UI thread, so the message is marshalled through
        /// Invoke.
        /// </summary>
        private void ReInstallPatchesProgress(object sender, PatchProgressEventargs e)
        {
            Invoke(new MethodInvoker(() => AddMessage(e.Message)));
        }
        /// <summary>
        /// Checks a version file on the download server and, if a newer version exists, downloads
        /// and opens the installer, then ends this process.
        /// </summary>
        private void UpdateFSOWithCurrentUserVersion()
        {
            // The version file is fetched from the FSN folder of the download address. Its first
            // line holds the server version, and its second line holds the installer path relative
            // to the download address.
            var versionTxt = "FSO.User.txt";
            var downloadAddress = DownloadFunctions.GetDownLoadAddress(DownloadFunctions.DownLoadBasePath.None);
            var versionTxtDownloadAddress = Common.WebAddressCombine(downloadAddress, "FSN", versionTxt);
            var tempFilePath = Path.Combine(Directories.GetTempPath(), versionTxt);
            DownloadFunctions.FileDownload(versionTxtDownloadAddress, tempFilePath);
            // A missing file after the download attempt means nothing could be fetched.
            if (!File.Exists(tempFilePath))
            {
                MessageBox.Show(Properties.Resources.FSOVersionCheckFileNotFound);
                return;
            }
            var lines = File.ReadAllLines(tempFilePath);
            if (lines.Length == 0)
            {
                MessageBox.Show(Properties.Resources.FSOVersionCheckFileIsEmpty);
                return;
            }
            var assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            var serverVersion = lines[0];
            var clientVersion = new Version(assemblyVersion);
            var fsoVersion = new Version(serverVersion);
            if (clientVersion >= fsoVersion)
            {
                MessageBox.Show(Properties.Resources.ZenneliaSoftwareIsUpToDate);
                return;
            }
            // The installer path is required only when an update is actually needed.
            if (lines.Length < 2)
            {
                MessageBox.Show(Properties.Resources.FSOVersionCheckHasNoInformation);
                return;
            }
            var fsoDownloadPath = lines[1];
            var fsoDownloadAddress = Common.WebAddressCombine(downloadAddress, fsoDownloadPath);

            // The installer is saved as FSO.msi in the temp folder and opened, then the process
            // exits at once with code 0. If the download leaves no file, the method returns
            // without a message.
            tempFilePath = Path.Combine(Directories.GetTempPath(), "FSO.msi");
            DownloadFunctions.FileDownload(fsoDownloadAddress, tempFilePath);
            if (!File.Exists(tempFilePath))
            {
                return;
            }
            StartForm.Open(tempFilePath);
            Environment.Exit(0);
        }
        /// <summary>
        /// Lets the user pick a target folder and downloads the demo projects into it, with
        /// DemoFinished reporting the outcome.
        /// </summary>
        private void DownloadDemoProjects()
        {
            // The completion callback is passed to the constructor and also assigned to Finished.
            var downloadUnpackCompleted = new DownloadUnpackNoUI(DemoFinished);
            downloadUnpackCompleted.Finished = DemoFinished;

            var folderBrowserDialog = new FolderBrowserDialog
            {
                SelectedPath = Settings.GetZenneliaRootPathLm(),
                Description = Properties.Resources.SelectFolderForDemoProjects
            };

            // The folder dialog starts at the configured root path. Canceling it returns before
            // any download begins.
            if (folderBrowserDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            DownloadFunctions.DownloadDemoProjects(folderBrowserDialog.SelectedPath, downloadUnpackCompleted);
        }
        /// <summary>
        /// Always logs the callback's message. Only Status 0 adds two more messages, the second of
        /// which names the demo folder.
        /// </summary>
        private void DemoFinished(object sender, DownloadUnpackCompletedEventArgs e)
        {
            Invoke(new MethodInvoker(() =>
            {
                AddMessage(e.Message);
                if (e.Status != 0)
                {
                    return;
                }
                AddMessage(Properties.Resources.DemoProjectsAlreadyExists);
                AddMessage(Properties.Resources.SeeFolder + e.Demofolder);
            }));
        }

        /// <summary>
        /// Matches the Name property exactly and case-sensitively; returns null when no page has
        /// that name.
        /// </summary>
        private TabPage GetTabpageFromName(TabControl tabs, string pageName)
        {
            return tabs.TabPages.Cast<TabPage>()
                .FirstOrDefault(tb => tb.Name == pageName);
        }

        /// <summary>
        /// Log handlers for the patch check. Events may arrive off the UI thread, so they marshal
        /// through Invoke.
        /// </summary>
        private void PatchProgress(object sender, PatchProgressEventargs e)
        {
            Invoke(new MethodInvoker(() => AddMessage(e.Message)));
        }
        private void PatchCompleted(object sender, PatchCompletedEventArgs e)
        {
            Invoke(new MethodInvoker(() => AddMessage(e.Message)));
        }
        /// <summary>
        /// Required by the interface. There is nothing to load, because the label lists are built
        /// on Load and on category clicks.
        /// </summary>
        public void InitData()
        {
        }

        /// <summary>
        /// Localized title for the hosting tab.
        /// </summary>
        public string GetTitle()
        {
            return Properties.Resources.ServiceSettingsTitle;
        }

        /// <summary>
        /// Restyles all four buttons from a single category value. The chosen button gets orange
        /// bold text on white; the others get black regular text on WhiteSmoke. Each font is
        /// derived from the button's current font with the new style.
        /// </summary>
        private void SetCategorySelected(Category category)
        {
            _btnPatches.ForeColor = category == Category.Patches ? Constants.ZenneliaOrange : Color.Black;
            _btnPatches.Font = new Font(_btnPatches.Font, category == Category.Patches ? FontStyle.Bold : FontStyle.Regular);
            _btnPatches.BackColor = category == Category.Patches ? Color.White : Color.WhiteSmoke;

            _btnInstallation.ForeColor = category == Category.Installation ? Constants.ZenneliaOrange : Color.Black;
            _btnInstallation.Font = new Font(_btnInstallation.Font, category == Category.Installation ? FontStyle.Bold : FontStyle.Regular);
            _btnInstallation.BackColor = category == Category.Installation ? Color.White : Color.WhiteSmoke;

            _btnMaintainance.ForeColor = category == Category.Maintenance ? Constants.ZenneliaOrange : Color.Black;
            _btnMaintainance.Font = new Font(_btnMaintainance.Font, category == Category.Maintenance ? FontStyle.Bold : FontStyle.Regular);
            _btnMaintainance.BackColor = category == Category.Maintenance ? Color.White : Color.WhiteSmoke;

            _btnStaticsToGo.ForeColor = category == Category.StaticsToGo ? Constants.ZenneliaOrange : Color.Black;
            _btnStaticsToGo.Font = new Font(_btnStaticsToGo.Font, category == Category.StaticsToGo ? FontStyle.Bold : FontStyle.Regular);
            _btnStaticsToGo.BackColor = category == Category.StaticsToGo ? Color.White : Color.WhiteSmoke;
        }

        /// <summary>
        /// Each category handler rebuilds the labels first, then restyles the buttons.
        /// </summary>
        private void _btnPatches_Click(object sender, EventArgs e)
        {
            SetCategoryVisible(Category.Patches);
            SetCategorySelected(Category.Patches);
        }
        /// <summary>
        /// Disposes the current labels and their own fonts, then builds the labels for the chosen
        /// category.
        /// </summary>
        private void SetCategoryVisible(Category category)
        {
            // ToList takes a snapshot, because disposing a control removes it from the Controls
            // collection and would break a live enumeration. The font is read before Dispose and
            // disposed after it, since each label owns a separate Font from AddServiceControl.
            foreach (var control in _panelControls.Controls.Cast<Control>().ToList())
            {
                var font = control.Font;
                control.Dispose();
                font.Dispose();
            }
            // Clears anything left in the collection, so the new labels start from an empty panel.
            _panelControls.Controls.Clear();
            // There is no default, so a category outside the four leaves the panel empty.
            switch (category)
            {
                case Category.Patches:
                    AddPatchFunctions();
                    break;
                case Category.Installation:
                    AddInstallationFunctions();
                    break;
                case Category.Maintenance:
                    AddMaintenanceFunctions();
                    break;
                case Category.StaticsToGo:
                    AddStaticsToGo();
                    break;
            }
        }
        private void btnInstallation_Click(object sender, EventArgs e)
        {
            SetCategoryVisible(Category.Installation);
            SetCategorySelected(Category.Installation);
        }
        private void _btnMaintainance_Click(object sender, EventArgs e)
        {
            SetCategoryVisible(Category.Maintenance);
            SetCategorySelected(Category.Maintenance);
        }

        private void _btnStaticsToGo_Click(object sender, EventArgs e)
        {
            SetCategoryVisible(Category.StaticsToGo);
            SetCategorySelected(Category.StaticsToGo);
        }
    }
}
