/*
 * Runs the start window: a row of update and status buttons, a rotating info tile with clickable
 * links, the customer number line and the settings and social-media controls. Load wires static
 * release and server events to handlers that re-enter the UI thread through Invoke, then starts
 * background tasks whose continuations fill the shared _messages list and the stackpanel row.
 * Update checks read stored status values (Functions.GetZenneliaCuManagementInt) and add one named
 * button per pending update; a button's Name doubles as its de-duplication key. The same install
 * commands arrive from the start option, from WM_COPYDATA messages sent by another process, and
 * from clicks on those buttons.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zennelia;
using Zennelia.Webservice.Client;
using Zennelia.Webservice.Controller;
using SelroVo.Controls;
using SelroVo.Enums;
using SelroVo.Helper;
using SelroVo.Installation;
using SelroVo.IO;
using SelroVo.Logging;
using SelroVo.Models;
using SelroVo.Net;
using SelroVo.Properties;
using SelroVo.Registry;
using SelroVo.TabViews;

namespace SelroVo.Dialogs
{
    public partial class StartForm : Form
    {

        /// <summary>
        /// Selects which stored status CheckForUpdates compares and which notification button it
        /// may add; DC covers both the foundation and the soil status.
        /// </summary>
        public enum UpdateCheckType
        {
            Patch,
            Release,
            Fso,
            DC
        }

        /// <summary>
        /// Edge length of the notification button icons in logical pixels, scaled through
        /// DpiScaling.GetScaledValue before each resize.
        /// </summary>
        private const int IconSize = 22;
        /// <summary>
        /// Id of the info-tile message offering to clear the temp folder; it keys the link caption
        /// in _linkTexts and lets the link handler find and remove that message once the folder is
        /// cleared.
        /// </summary>
        private const int DeleteTempDirId = 1338;
        /// <summary>
        /// Id of the cache-clearing hint, used like DeleteTempDirId for its caption and for
        /// removing the message after the clearing task is started.
        /// </summary>
        private const int DeleteCacheDirId = 1339;
        /// <summary>
        /// Position in _messages of the message on the info tile; the next/previous helpers wrap it
        /// into 0..Count-1.
        /// </summary>
        private int _messageIndex;
        /// <summary>
        /// Link actions start with "/" so the LinkClicked handler runs them as internal commands
        /// instead of opening them as web addresses.
        /// </summary>
        private const string DeleteZenneliaTemp = "/deletefrilotemp";
        private const string DeleteZenneliaCache = "/deletefrilocache";
        private const string DeleteZenneliaReleases = "/deletefriloreleases";
        /// <summary>
        /// Written by the background task in SetCustomerData and read by the F8 handler and
        /// DisableTeamViewer; it stays 0 until that task has finished.
        /// </summary>
        private int _customerNumber;

        /// <summary>
        /// Command-line option handed in before the form loads; CheckStartOptions ignores null and
        /// "programs", runs the three update options and opens the configuration dialog on the
        /// given tab for anything else.
        /// </summary>
        public string StartOption { get; set; }

        /// <summary>
        /// When true, Load shows the stored update results at once through CheckAllUpdates instead
        /// of waiting for a new check.
        /// </summary>
        public bool UpdatesAlreadyChecked { get; set; }

        /// <summary>
        /// Raised on Shown, when the local installation server changes and by RequestUpdateCheck;
        /// the subscriber is expected to run the check and report back through
        /// UpdateCheckCompleted.
        /// </summary>
        public event EventHandler UpdateCheckRequested;

        /// <summary>
        /// Messages shown on the info tile, in display order; background tasks and Invoke'd
        /// additions append to it and the page indicator is re-initialised with its count after
        /// each change.
        /// </summary>
        private readonly List<ClientMessageData> _messages = new List<ClientMessageData>();
        /// <summary>
        /// Windows Forms timer, so its Tick runs on the UI thread; it rotates the tile every 8
        /// seconds once more than one message exists, and hovering over the text stops it.
        /// </summary>
        private readonly Timer _messagesTimer = new Timer();
        /// <summary>
        /// Link captions by message id; SetMessage prefers an entry here over the message's own
        /// LinkDetailText.
        /// </summary>
        public Dictionary<long, string> _linkTexts = new Dictionary<long, string>()
        {
            { 1337, "Link zur Webseite" },
            { DeleteTempDirId, Resources.DeleteNow },
            { DeleteCacheDirId, Resources.DeleteNow },
            { 1340, "Zur Liste der Installationen" }
        };

        /// <summary>
        /// File path accepted in DoDragEnter and consumed in DoDragDrop; DoDragLeave resets it to
        /// empty so a cancelled drag leaves nothing behind.
        /// </summary>
        private string _draggedFile = string.Empty;

        public StartForm()
        {
            Localization.SetUILanguage();
            InitializeComponent();
            RegisterControlEventHandlers();
            // Mono raises Load while it is still creating the window and notes the creating thread
            // only afterwards; until then Invoke from the tasks that Load starts runs on their own
            // thread. The handle is therefore created here, before the window is shown.
            CreateHandle();
        }




        /// <summary>
        /// Subscribes to events raised outside the form; each handler goes through Invoke because
        /// the raising code need not run on the UI thread.
        /// </summary>
        private void ZenneliaSoftwareSelection_Load(object sender, EventArgs e)
        {
            LocalInstallationServer.LocalInstallationServerChanged += (o, args) => Invoke(new MethodInvoker(() =>
            {
                UpdateCheckRequested?.Invoke(this, EventArgs.Empty);
            }));
            Release.SetQualifiedReleaseCompleted += (o, args) => Invoke(new Action(() =>
            {
                Common.SetFormHeader(this);
            }));
            Release.ReleaseActivated += (o, args) => Invoke(new Action(() =>
            {
                // Activating a release empties the whole button row first, since buttons left from
                // the previous release would no longer apply; then only the patch check is rerun
                // when the event asks for it.
                ClearUpdates();
                Common.SetFormHeader(this);
                if (args.CheckForUpdates)
                {
                    CheckForUpdates(UpdateCheckType.Patch);
                }
            }));
            // The local server default is set before the header is written, so the first header
            // already reflects it.
            Release.SetLocalServerDefault();
            Common.SetFormHeader(this);
            KeyPreview = true;
            SetCustomerData();
            // Without stored results the update buttons appear later, after Shown raises
            // UpdateCheckRequested and the check calls UpdateCheckCompleted.
            if (UpdatesAlreadyChecked)
            {
                CheckAllUpdates();
            }
            SetNewestReleaseNotActiveNotification();
            // With init set, only the "internet check off" label is shown now; a "reduced" label
            // waits for the next SetInformationMessages call.
            SetInformationMessages(true);
            SetInfoTile();
            CheckStartOptions();
            CheckForDCUpdate();
        }


        /// <summary>
        /// Nothing is checked when internet checks are off; otherwise both DC statuses are reset to
        /// -1 before the check starts, so values from an earlier run cannot produce a button while
        /// this one is still in progress.
        /// </summary>
        private void CheckForDCUpdate()
        {
            if (Settings.GetInternetCheckStatus() == InternetCheckStatus.InternetCheckOff)
                return;
            Functions.SetZenneliaCuManagement("DCFoundationStatus", -1);
            Functions.SetZenneliaCuManagement("DCSoilStatus", -1);
            var updateFunctions = new UpdateFunctions();
            updateFunctions.OnDcUpdateCheckCompleted += UpdateFunctionsOnDcUpdateCheckCompleted;
            updateFunctions.CheckDCUpdateAvailable();
        }

        /// <summary>
        /// Stores both results as integers, then reuses the common path so CheckForUpdates compares
        /// them against InstallationStatus.UpdateRequired.
        /// </summary>
        private void UpdateFunctionsOnDcUpdateCheckCompleted(object sender, DCCheckCompletedEventArgs e)
        {
            Functions.SetZenneliaCuManagement("DCFoundationStatus", (int) e.FoundationInstallationStatus);
            Functions.SetZenneliaCuManagement("DCSoilStatus", (int) e.SoilInstallationStatus);
            UpdateCheckCompleted(UpdateCheckType.DC);
        }

        /// <summary>
        /// Removes the support item and the separator above it from the settings menu when
        /// Common.DisablingTeamViewerRequired says so; the F8 handler makes the same test.
        /// </summary>
        private void DisableTeamViewer(int customerNumber)
        {
            if (Common.DisablingTeamViewerRequired(customerNumber))
            {
                _settingsMenu.Items.Remove(toolStripMenuItemTeamViewer);
                _settingsMenu.Items.Remove(toolStripSeparator1);
            }
        }

        /// <summary>
        /// Adds a button whose click hides itself, downloads and opens the given file and records
        /// it as read; the Invoke around the addition lets callers on other threads use it, and the
        /// name check adds the button at most once.
        /// </summary>
        private void SetZenneliaAktuellNotification(string filename, string link)
        {
            var action = new Action(() => { ShowZenneliaAktuell(filename, link); });

            int iconSize = DpiScaling.GetScaledValue(IconSize);
            var icon = DpiScaling.ResizeImage(Resources.update_friloaktuell, iconSize, iconSize);
            var button = new Button
            {
                Name = "Zennelia.Aktuell",
                Text = Resources.NewZenneliaAktuellAvailable,
                AutoSize = true,
                BackColor = Color.White,
                ForeColor = Color.Black,
                TextAlign = ContentAlignment.MiddleRight,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderColor = Color.Gray, BorderSize = 0 },
                Font = new Font(Font.FontFamily, 9, FontStyle.Regular),
                Image = icon,
                ImageAlign = ContentAlignment.MiddleLeft,
                TextImageRelation = TextImageRelation.ImageBeforeText,
            };
            button.Click += (sender, args) =>
            {
                Invoke(new Action(() =>
                {
                    button.Visible = false;
                    action();
                    Settings.SetZenneliaAktuellRead();
                }));
            };
            Invoke(new Action(() =>
            {
                if (!stackpanel.Controls.ContainsKey(button.Name))
                {
                    stackpanel.Controls.Add(button);
                }
            }));
        }

        /// <summary>
        /// Downloads into the temp directory under the given file name and opens the result; when
        /// the download leaves no file there, nothing is opened and no message is shown.
        /// </summary>
        private void ShowZenneliaAktuell(string filename, string link)
        {
            var path = System.IO.Path.Combine(Directories.GetTempPath(), filename);
            DownloadFunctions.FileDownload(link, path);
            if (!File.Exists(path))
            {
                return;
            }
            Open(path);
        }

       
        /// <summary>
        /// Opens a web address, folder or document with its associated program. Off Windows the shell
        /// cannot do that, so the desktop opener (xdg-open) is started directly, for an msi msiexec.
        /// </summary>
        internal static void Open(string address)
        {
            // On Windows the shell opens addresses, folders and documents itself from
            // Process.Start.
            if (System.Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Process.Start(address);
                return;
            }
            if (address.EndsWith(".msi", StringComparison.OrdinalIgnoreCase))
            {
                // With UseShellExecute off the program is started directly; the quotes keep a path
                // with spaces together as one argument.
                Process.Start(new ProcessStartInfo("msiexec.exe", "/i \"" + address + "\"") { UseShellExecute = false });
                return;
            }
            Process.Start(new ProcessStartInfo("xdg-open", "\"" + address + "\"") { UseShellExecute = false });
        }

        /// <summary>
        /// The flag is read before the dialog is built, so no dialog appears unless the stored
        /// setting is 1 or the caller forces it; OK from the dialog means the licence may have
        /// changed, so the customer line is reloaded.
        /// </summary>
        private void ShowDemoMessage(bool forceShow = false)
        {
            if ((Functions.GetZenneliaCuSettingsInt(Constants.RegItemLicenceShowDemoMessage, 0) == 1 || forceShow)
                && new DemoLicenceInfo().ShowDialog(this) == DialogResult.OK)
            {
                SetCustomerData();
            }
        }

        /// <summary>
        /// Removes any existing internet-status label first and adds a new one only when the check
        /// is not at full level, so repeated calls leave at most one label.
        /// </summary>
        private void SetInformationMessages(bool init = false)
        {
            _rtbInfo.ForceRefresh();

            if (stackpanel.Controls.ContainsKey("InternetCheckStatus"))
            {
                var controls = stackpanel.Controls.Find("InternetCheckStatus", true);
                foreach (var control in controls)
                {
                    stackpanel.Controls.Remove(control);
                }
            }
            if (Settings.GetInternetCheckStatus() != InternetCheckStatus.InternetCheckFull)
            {
                SetInternetCheckStatus(init);
            }
        }

        /// <summary>
        /// The update options start the installation and remove the matching notification button by
        /// its Name; any other non-empty option is treated as a configuration tab name.
        /// </summary>
        private void CheckStartOptions()
        {
            if (StartOption != null && StartOption != "programs")
            {
                if (new List<string> { "/updaterelease", "/updatepatch", "/updatefso" }.Contains(StartOption))
                {
                    Control[] controls = null;
                    switch (StartOption)
                    {
                        case "/updaterelease":
                            controls = stackpanel.Controls.Find("Release", true);
                            StartReleaseInstallation();
                            break;
                        case "/updatepatch":
                            controls = stackpanel.Controls.Find("Patches", true);
                            StartPatchInstallation();
                            break;
                        case "/updatefso":
                            controls = stackpanel.Controls.Find("FSO", true);
                            StartFsoInstallation();
                            break;
                    }
                    if (controls != null && controls.Any())
                    {
                        foreach (var control in controls)
                        {
                            stackpanel.Controls.Remove(control);
                        }
                    }
                }
                else
                {
                    var configForm = new ZenneliaConfiguration
                    {
                        StartTab = StartOption
                    };
                    // Closing the configuration reloads customer data, since a licence change
                    // there alters the number and the demo state.
                    configForm.Closed += (o, args) => SetCustomerData();
                    configForm.ShowDialog(this);
                }
            }
        }

        /// <summary>
        /// Asks the subscriber for an update check only once the window is visible; results come
        /// back through UpdateCheckCompleted.
        /// </summary>
        private void ZenneliaSoftwareSelection_Shown(object sender, EventArgs e)
        {
            UpdateCheckRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// KeyPreview is on, so these keys reach the form even when a child control has focus.
        /// </summary>
        private void ZenneliaSoftwareSelection_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // F8 is refused under the same condition that removes the support item from the
                // menu.
                case Keys.F8:
                    if (Common.DisablingTeamViewerRequired(_customerNumber))
                    {
                        return;
                    }
                    Common.StartTeamViewerWithDialog();
                    break;
                // F10 is honoured only for the internal status; the manager is looked for in its
                // own folder first, then in Zennelia.Software, and if found this process exits
                // with code 0 after starting it.
                case Keys.F10:
                    if (Settings.GetInternalStatus())
                    {
                        var installationPath = Directories.GetInstallationPath();
                        var internalManagerPath = System.IO.Path.Combine(installationPath, "Zennelia.Internal.Manager",
                            "ZenneliaInternalManager.exe");
                        if (!File.Exists(internalManagerPath))
                        {
                            internalManagerPath = System.IO.Path.Combine(installationPath, "Zennelia.Software",
                                "ZenneliaInternalManager.exe");
                        }
                        if (!File.Exists(internalManagerPath))
                        {
                            MessageBox.Show($@"Der ZenneliaInternalManager wurde nicht gefunden.{System.Environment.NewLine}Kopieren Sie das Verzeichnis P:/Dienstprogramme/Zennelia.Internal.Manager{System.Environment.NewLine}"
                                            + @"in das lokale ZENNELIA Verzeichnis, parallel zu Zennelia.Software");
                            return;
                        }
                        Process.Start(internalManagerPath);
                        System.Environment.Exit(0);
                    }
                    break;
                // R shows information about the release currently installed.
                case Keys.R:
                    Release.ShowReleaseInfo(this, Release.GetInstalledReleaseName());
                    break;
            }
        }

        /// <summary>
        /// Runs from the constructor, so every handler is attached before Load and before any timer
        /// or task can fire.
        /// </summary>
        private void RegisterControlEventHandlers()
        {
            RegisterInfoTileControlEvents();
            RegisterToolStripItemEvents();
            RegisterSettingsEvents();
            RegisterSocialMediaEvents();
            // Only the left button starts the tile action; other mouse buttons are ignored.
            _fccTile.MouseClick += (sender, args) =>
            {
                if (args.Button == MouseButtons.Left)
                {
                    StartFcc();
                }
            };
        }

        /// <summary>
        /// Swaps the settings image for hover, pressed and normal states; a click opens the menu at
        /// the button's bottom-right corner, growing below and to the left so it stays under the
        /// button.
        /// </summary>
        private void RegisterSettingsEvents()
        {
            _btnSettings.MouseEnter += (sender, args) =>
            {
                _btnSettings.Image = Resources.settings_dropdown_hover;
            };
            _btnSettings.MouseLeave += (sender, args) =>
            {
                _btnSettings.Image = Resources.settings_dropdown;
            };
            _btnSettings.MouseDown += (sender, args) =>
            {
                _btnSettings.Image = Resources.settings_dropdown_pressed;
            };
            _btnSettings.MouseUp += (sender, args) => { _btnSettings.Image = Resources.settings_dropdown; };
            _btnSettings.Click += (sender, args) =>
            {
                // _btnSettings.Right and Bottom are in form coordinates, since the designer adds
                // the button to the form, so the form's PointToScreen converts them.
                _settingsMenu.Show(this.PointToScreen(new Point(_btnSettings.Right, _btnSettings.Bottom)),
                    ToolStripDropDownDirection.BelowLeft);
            };
        }

        /// <summary>
        /// Each of the five buttons starts at the small size and grows to the big one on enter and
        /// press, shrinking again on leave and release; after every resize its background image is
        /// rescaled to the new size.
        /// </summary>
        private void RegisterSocialMediaEvents()
        {
            DpiScaling.AdjustButtonImageDpiScale(_btnXi);
            // The sizes are scaled once here and captured by all the handlers below, e.g. 22 and
            // 20 logical pixels become the hover and resting sizes.
            int valueBig = DpiScaling.GetScaledValue(22);
            int valueSmall = DpiScaling.GetScaledValue(20);
            _btnXi.Size = new Size(valueSmall, valueSmall);
            _btnLi.Size = new Size(valueSmall, valueSmall);
            _btnYt.Size = new Size(valueSmall, valueSmall);
            _btnFb.Size = new Size(valueSmall, valueSmall);
            _btnTw.Size = new Size(valueSmall, valueSmall);
            _btnXi.MouseEnter += (sender, args) =>
            {
                _btnXi.Size = new Size(valueBig, valueBig);
                DpiScaling.AdjustButtonImageDpiScale(_btnXi);
            };
            _btnXi.MouseLeave += (sender, args) =>
            {
                _btnXi.Size = new Size(valueSmall, valueSmall);
                DpiScaling.AdjustButtonImageDpiScale(_btnXi);
            };
            _btnXi.MouseDown += (sender, args) =>
            {
                _btnXi.Size = new Size(valueBig, valueBig);
                DpiScaling.AdjustButtonImageDpiScale(_btnXi);
            };
            _btnXi.MouseUp += (sender, args) =>
            {
                _btnXi.Size = new Size(valueSmall, valueSmall);
                DpiScaling.AdjustButtonImageDpiScale(_btnXi);
            };
            _btnXi.Click += (sender, args) =>
            {
                Open("https://www.xing.com/companies/vendorsoftware");
            };

            DpiScaling.AdjustButtonImageDpiScale(_btnLi);
            _btnLi.MouseEnter += (sender, args) =>
            {
                _btnLi.Size = new Size(valueBig, valueBig);
                DpiScaling.AdjustButtonImageDpiScale(_btnLi);
            };
            _btnLi.MouseLeave += (sender, args) =>
            {
                _btnLi.Size = new Size(valueSmall, valueSmall);
                DpiScaling.AdjustButtonImageDpiScale(_btnLi);
            };
            _btnLi.MouseDown += (sender, args) =>
            {
                _btnLi.Size = new Size(valueBig, valueBig);
                DpiScaling.AdjustButtonImageDpiScale(_btnLi);
            };
            _btnLi.MouseUp += (sender, args) =>
            {
                _btnLi.Size = new Size(valueSmall, valueSmall);
                DpiScaling.AdjustButtonImageDpiScale(_btnLi);
            };
            _btnLi.Click += (sender, args) =>
            {
                Open("https://www.linkedin.com/company/vendor-software/");
            };

            DpiScaling.AdjustButtonImageDpiScale(_btnTw);
            _btnTw.MouseEnter += (sender, args) =>
            {
                _btnTw.Size = new Size(valueBig, valueBig);
                DpiScaling.AdjustButtonImageDpiScale(_btnTw);
            };
            _btnTw.MouseLeave += (sender, args) =>
            {
                _btnTw.Size = new Size(valueSmall, valueSmall);
                DpiScaling.AdjustButtonImageDpiScale(_btnTw);
            };
            _btnTw.MouseDown += (sender, args) =>
            {
                _btnTw.Size = new Size(valueBig, valueBig);
                DpiScaling.AdjustButtonImageDpiScale(_btnTw);
            };
            _btnTw.MouseUp += (sender, args) =>
            {
                _btnTw.Size = new Size(valueSmall, valueSmall);
                DpiScaling.AdjustButtonImageDpiScale(_btnTw);
            };
            _btnTw.Click += (sender, args) =>
            {
                Open("https://twitter.com/VendorSoftware");
            };

            DpiScaling.AdjustButtonImageDpiScale(_btnYt);
            _btnYt.MouseEnter += (sender, args) =>
            {
                _btnYt.Size = new Size(valueBig, valueBig);
                DpiScaling.AdjustButtonImageDpiScale(_btnYt);
            };
            _btnYt.MouseLeave += (sender, args) =>
            {
                _btnYt.Size = new Size(valueSmall, valueSmall);
                DpiScaling.AdjustButtonImageDpiScale(_btnYt);
            };
            _btnYt.MouseDown += (sender, args) =>
            {
                _btnYt.Size = new Size(valueBig, valueBig);
                DpiScaling.AdjustButtonImageDpiScale(_btnYt);
            };
            _btnYt.MouseUp += (sender, args) =>
            {
                _btnYt.Size = new Size(valueSmall, valueSmall);
                DpiScaling.AdjustButtonImageDpiScale(_btnYt);
            };
            _btnYt.Click += (sender, args) =>
            {
                Open("https://www.youtube.com/channel/VENDOR_CHANNEL_ID");
            };

            DpiScaling.AdjustButtonImageDpiScale(_btnFb);
            _btnFb.MouseEnter += (sender, args) =>
            {
                _btnFb.Size = new Size(valueBig, valueBig);
                DpiScaling.AdjustButtonImageDpiScale(_btnFb);
            };
            _btnFb.MouseLeave += (sender, args) =>
            {
                _btnFb.Size = new Size(valueSmall, valueSmall);
                DpiScaling.AdjustButtonImageDpiScale(_btnFb);
            };
            _btnFb.MouseDown += (sender, args) =>
            {
                _btnFb.Size = new Size(valueBig, valueBig);
                DpiScaling.AdjustButtonImageDpiScale(_btnFb);
            };
            _btnFb.MouseUp += (sender, args) =>
            {
                _btnFb.Size = new Size(valueSmall, valueSmall);
                DpiScaling.AdjustButtonImageDpiScale(_btnFb);
            };
            _btnFb.Click += (sender, args) =>
            {
                Open("https://www.facebook.com/vendorteam/");
            };

        }

        /// <summary>
        /// The docs submenu is looked up by its designer Name; renaming that item would make the
        /// lookup return null and the cast fail here.
        /// </summary>
        private void RegisterToolStripItemEvents()
        {
            var dropDown = (ToolStripDropDownMenu) ((ToolStripDropDownItem) _settingsMenu.Items["toolStripMenuItemDocs"])
                .DropDown;
            // Matches the main menu, which has ShowImageMargin off, so the submenu has no empty
            // icon column.
            dropDown.ShowImageMargin = false;
            dropDown.ShowCheckMargin = false;
            dropDown.BackColor = Color.White;

            // The German admin UI picks the German page; every other language gets the English
            // one.
            toolStripMenuItemHomePage.Click += (sender, args) =>
            {
                Open(Localization.IsGermanAdminUI() ? "https://www.vendor.example/de/" : "https://www.vendor.example/en/");
            };

            fAQToolStripMenuItem.Click += (sender, args) =>
            {
                Open(Localization.IsGermanAdminUI() ? "https://www.vendor.example/faq/" : "https://www.vendor.example/en/faq/");
            };

            toolStripMenuItemSettings.Click += (sender, args) =>
            {
                var configForm = new ZenneliaConfiguration();
                // Reloads customer data after the dialog closes, since the licence may have been
                // changed there.
                configForm.Closed += (o, closedArgs) => SetCustomerData();
                configForm.ShowDialog(this);
            };
            toolStripMenuItemAbout.Click += (sender, args) =>
            {
                // The About dialog is disposed as soon as it closes.
                using (var about = new About())
                {
                    about.ShowDialog(this);
                }
            };
            helpToolStripMenuItem.Click += (sender, args) =>
            {
                Open(Localization.IsGermanAdminUI() ? @"https://www.vendor.example/wp-content/uploads/DE/Manuals/vendor-software.pdf" : @"https://www.vendor.example/wp-content/uploads/EN/Manuals/vendor-software_eng.pdf" );
            };
            toolStripMenuItemTeamViewer.Click += (sender, args) => Common.StartTeamViewerWithDialog();
            // Both news items lead to the same page.
            zenneliaAktuellToolStripMenuItem.Click += (sender, args) => ShowUpdateNews();
            zenneliaUpdateToolStripMenuItem.Click += (sender, args) => ShowUpdateNews();
        }

        private void ShowUpdateNews()
        {
            // Only here are Open failures swallowed, such as having no handler for the
            // URL; the other links let them propagate.
            try
            {
            Open(Localization.IsGermanAdminUI()
                ? @"https://www.vendor.example/news-updates/"
                : @"https://www.vendor.example/en/news-updates/");
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// The arrow images are shown only while the pointer is over the tile; entering the text
        /// stops the rotation timer so a message can be read and leaving restarts it.
        /// </summary>
        private void RegisterInfoTileControlEvents()
        {
            _rtbInfo.MouseEnter += (sender, args) =>
            {
                _pbPrevInfo.Image = Resources.Prev;
                _pbNextInfo.Image = Resources.Next;
                _messagesTimer.Stop();
            };
            _rtbInfo.MouseLeave += (sender, args) =>
            {
                _messagesTimer.Start();
                _pbPrevInfo.Image = null;
                _pbNextInfo.Image = null;
            };
            _panelInfos.MouseEnter += (sender, args) =>
            {
                _pbPrevInfo.Image = Resources.Prev;
                _pbNextInfo.Image = Resources.Next;
            };
            _panelInfos.MouseLeave += (sender, args) =>
            {
                _pbPrevInfo.Image = null;
                _pbNextInfo.Image = null;
            };
            _pageIndicator.MouseEnter += (sender, args) =>
            {
                _pbPrevInfo.Image = Resources.Prev;
                _pbNextInfo.Image = Resources.Next;
            };
            // Each arrow shows its pressed image on MouseDown and steps through the messages on
            // MouseUp; MouseMove puts the normal image back after a press.
            _pbPrevInfo.MouseEnter += (sender, args) => { ((PictureBox) sender).Image = Resources.Prev; };
            _pbPrevInfo.MouseLeave += (sender, args) => { ((PictureBox) sender).Image = null; };
            _pbPrevInfo.MouseDown += (sender, args) => { ((PictureBox) sender).Image = Resources.Prev_pressed; };
            _pbNextInfo.MouseMove += (sender, args) => { ((PictureBox) sender).Image = Resources.Next; };
            _pbPrevInfo.MouseUp += (sender, args) =>
            {
                ((PictureBox) sender).Image = Resources.Prev;
                SetPrevInfoIndex();
            };
            _pbNextInfo.MouseDown += (sender, args) => { ((PictureBox) sender).Image = Resources.Next_pressed; };
            _pbNextInfo.MouseEnter += (sender, args) => { ((PictureBox) sender).Image = Resources.Next; };
            _pbNextInfo.MouseLeave += (sender, args) => { ((PictureBox) sender).Image = null; };
            _pbPrevInfo.MouseMove += (sender, args) => { ((PictureBox) sender).Image = Resources.Prev; };
            _pbNextInfo.MouseUp += (sender, args) =>
            {
                ((PictureBox) sender).Image = Resources.Next;
                SetNextInfoIndex();
            };

            // The action is the part of the link text after the first '#':
            // "caption#/deletefrilotemp" yields "/deletefrilotemp". With no '#', IndexOf returns
            // -1, the start becomes 0 and the length is the full length, so the whole text is
            // used.
            _rtbInfo.LinkClicked += (sender, args) =>
            {
                var index = args.LinkText.IndexOf("#", StringComparison.Ordinal) + 1;
                var linkAction = args.LinkText.Substring(index, args.LinkText.Length - (args.LinkText.IndexOf("#", StringComparison.Ordinal)) - 1);
                // Actions starting with "/" are internal commands; every other action is opened
                // only if it parses as an absolute http or https address.
                if (linkAction.StartsWith("/"))
                {
                    ClientMessageData removalMessage = null;
                    switch (linkAction)
                    {
                        case DeleteZenneliaTemp:
                            // The temp folder is cleared on the UI thread, while the cache below
                            // is cleared on a worker task and its confirmation is Invoke'd back
                            // once the task ends.
                            Directories.ClearZenneliaTempFolder(this);
                            removalMessage = _messages.SingleOrDefault(c => c.Id == DeleteTempDirId);
                            break;
                        case DeleteZenneliaCache:
                            Task.Factory.StartNew(Directories.ClearZenneliaCacheFolder).ContinueWith(x =>
                            {
                                Invoke(new Action(() =>
                                {
                                    // The confirmation dialog is given 3000 as its third argument.
                                    new MessageForm(Resources.FolderDeleted, "", 3000).ShowDialog(this);
                                }));
                            });
                            removalMessage = _messages.SingleOrDefault(c => c.Id == DeleteCacheDirId);
                            break;
                        case DeleteZenneliaReleases:
                            // The releases hint is not removed here; it only opens the
                            // configuration on the release tab.
                            var configForm = new ZenneliaConfiguration
                            {
                                StartTab = "release"
                            };
                            configForm.ShowDialog(this);
                            break;
                    }
                    // Removing a handled hint re-initialises the indicator with the new count and
                    // steps back one message, which keeps the index in range: with 4 messages at
                    // index 3, removal leaves 3 messages and index 2.
                    if (removalMessage != null)
                    {
                        _messages.Remove(removalMessage);
                        _pageIndicator.Init(_messages.Count);
                        SetPrevInfoIndex();
                    }
                    return;
                }
                if (Uri.TryCreate(linkAction, UriKind.Absolute, out var linkUri)
                    && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
                {
                    Open(linkUri.AbsoluteUri);
                }
            };
        }

        /// <summary>
        /// Picks a label for the off and reduced states and none for full; on init only the off
        /// state is shown. The label replaces any earlier one of the same name and is appended
        /// after the update buttons.
        /// </summary>
        private void SetInternetCheckStatus(bool init = false)
        {
            var iCheckStatus = Settings.GetInternetCheckStatus();
            Label label = null;
            var name = "InternetCheckStatus";
            switch (iCheckStatus)
            {
                //internet check deaktiviert
                case InternetCheckStatus.InternetCheckOff:
                    label = new Label { Text = Resources.RemarkInterchecksSuspended };
                    break;

                //internet check reduziert
                case InternetCheckStatus.InternetCheckReduced:
                    label = new Label { Text = Resources.RemarkInternetCheckReducedToPatches };
                    break;
            }

            // On the first call only a complete suspension is shown, so a reduced check adds no
            // label until a later refresh.
            if (init && iCheckStatus != InternetCheckStatus.InternetCheckOff)
            {
                return;
            }

            if (label != null)
            {
                label.Name = name;
                label.ForeColor = Constants.ZenneliaOrange;
                label.AutoSize = true;
                label.Dock = DockStyle.Fill;
                label.Font = new Font(Font.FontFamily, 9, FontStyle.Bold);
                label.TextAlign = ContentAlignment.MiddleCenter;
                var controls = stackpanel.Controls.Find(name, false);
                foreach (var control in controls)
                {
                    if (stackpanel.Controls.Contains(control))
                    {
                        stackpanel.Controls.Remove(control);
                    }
                }
                // Two leading spaces separate the label from buttons already in the row.
                if (stackpanel.Controls.Count > 0)
                {
                    label.Text = "  " + label.Text;
                }
                stackpanel.Controls.Add(label);
            }
        }

        /// <summary>
        /// Loads the client messages on a worker task and keeps those meant for this customer; the
        /// UI continuation then shows them and starts rotation when there are several.
        /// </summary>
        private void SetInfoTile()
        {
            Task.Factory.StartNew(() =>
            {
                var clientMessages = new ClientMessages();
                var licence = new ZenneliaLicence(true);
                var customerNumber = licence.CustomerId;
                var customerService = licence.CustomerService;
                var filterOutTranslations = !Localization.IsGermanAdminUI();
                var messages = clientMessages.GetClientMessages(customerNumber, filterOutTranslations);
                // A null result returns with _messages empty; the continuation still runs and
                // shows the homepage placeholder.
                if (messages == null)
                {
                    return;
                }
                foreach (var message in messages)
                {
                    // SSV messages are skipped unless the licence has customer service; messages
                    // with a customer number are kept only for that customer, while those without
                    // one go to everyone.
                    if (message.SSV && !customerService)
                    {
                        continue;
                    }
                    if (message.CustomerNumber != null && message.CustomerNumber != customerNumber)
                    {
                        continue;
                    }
                    _messages.Add(message);
                }
            }).ContinueWith(c => Invoke(new Action(() =>
            {
                _pageIndicator.Visible = true;
                if (!_messages.Any())
                {
                    // Id 1337 makes SetMessage take this placeholder's link caption from
                    // _linkTexts.
                    _messages.Add(new ClientMessageData
                    {
                        Id = 1337,
                        Title = "Zennelia Homepage",
                        Message = Resources.VisitHomePage,
                        Link = "https://www.vendor.example"
                    });
                    SetMessage(_messages[0]);
                    SetZenneliaDirectorySizeInfoMessages();
                }
                else
                {
                    // Arrows, indicator and the 8-second timer are set up only for two or more
                    // messages; each tick moves on through SetNextInfoIndex, which also restarts
                    // the countdown.
                    if (_messages.Count > 1)
                    {
                        _pbNextInfo.Visible = true;
                        _pbPrevInfo.Visible = true;
                        _pageIndicator.Visible = true;
                        _pageIndicator.Init(_messages.Count);
                        _messagesTimer.Interval = 8000;
                        _messagesTimer.Tick += (sender, args) =>
                        {
                            SetMessage(_messages[_messageIndex]);
                            SetNextInfoIndex();
                        };
                        SetMessage(_messages[0]);
                        _messagesTimer.Start();
                    }
                    else
                    {
                        SetMessage(_messages[0]);
                    }
                    // The directory-size hints are added after the first message is shown and
                    // enter the rotation at the end of the list.
                    SetZenneliaDirectorySizeInfoMessages();
                }
            })));
        }

        /// <summary>
        /// Measures the temp and cache folders and the installed releases on a worker task and adds
        /// at most three hints, each added through Invoke so _messages only changes on the UI
        /// thread.
        /// </summary>
        private void SetZenneliaDirectorySizeInfoMessages()
        {
            Task.Factory.StartNew(() =>
            {
                // The temp hint appears above half a gigabyte and the cache hint above 2 GB; a
                // 2.34 GB cache is shown as 2.3 through the "0.0" format, with the current
                // culture's decimal separator.
                if (Directories.GetDirectorySizeInGB(Zennelia.Environment.TmpPath) > .5)
                {
                    Invoke(new Action(() => _messages.Add(new ClientMessageData
                    {
                        Id = DeleteTempDirId,
                        Title = Resources.CleanZenneliaTempDir,
                        Message = Resources.CleanZenneliaTempDirMessage,
                        Link = DeleteZenneliaTemp
                    })));
                }
                var cacheDirectorySize = Directories.GetDirectorySizeInGB(Directories.GetZenneliaCachePath());
                if (cacheDirectorySize > 2)
                {
                    Invoke(new Action(() => _messages.Add(new ClientMessageData
                    {
                        Id = DeleteCacheDirId,
                        Title = Resources.CleanZenneliaCacheDir,
                        Message = string.Format(Resources.CleanZenneliaCacheDirMessage, cacheDirectorySize.ToString("0.0")),
                        Link = DeleteZenneliaCache
                    })));
                }
                var whitelist = new List<string> { "alpha", "prerelease", "finalrelease" };
                // A release counts when its lower-cased folder name contains one of the whitelist
                // entries. More than four matches add the hint linking to the release tab.
                var installedReleaseList = InstallationsView.GetInstalledReleaseList(false)
                    .Where(c => whitelist.Any(r => System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(c)).ToLower().Contains(r))).ToList();
                installedReleaseList.Sort();
                if (installedReleaseList.Count > 4)
                {
                    Invoke(new Action(() => _messages.Add(new ClientMessageData
                    {
                        Id = 1340,
                        Title = Resources.OldInstallationsFound,
                        Message = Resources.OldInstallationsFoundMessage,
                        Link = DeleteZenneliaReleases
                    })));
                }
            }).ContinueWith(c => Invoke(new Action(() => _pageIndicator.Init(_messages.Count))));
        }

        /// <summary>
        /// The title is written at 12 pt and the body at 9 pt; the link caption is taken from
        /// _linkTexts by id first, then from LinkDetailText, then falls back to "Details", so id
        /// 1338 shows Resources.DeleteNow.
        /// </summary>
        private void SetMessage(ClientMessageData message)
        {
            _rtbInfo.Clear();
            var regularFont = new Font(Font.FontFamily, 12, FontStyle.Regular);
            _rtbInfo.AppendText(message.Title, Color.Black, regularFont);
            regularFont = new Font(Font.FontFamily, 9, FontStyle.Regular);
            _rtbInfo.AppendText(System.Environment.NewLine + System.Environment.NewLine + message.Message + System.Environment.NewLine, Color.Black, regularFont);
            if (!string.IsNullOrEmpty(message.Link))
            {
                _rtbInfo.AppendText(System.Environment.NewLine);
                var linkDescription = string.IsNullOrEmpty(message.LinkDetailText) ? "Details" : message.LinkDetailText;
                if (_linkTexts.ContainsKey(message.Id))
                {
                    linkDescription = _linkTexts[message.Id];
                }
                _rtbInfo.InsertLink(linkDescription, message.Link, regularFont);
            }
            _rtbInfo.Refresh();
        }

        /// <summary>
        /// Steps forward and wraps: with 3 messages, index 2 becomes 3 and then 0. Stopping and
        /// starting the timer restarts the 8-second wait so a manual step is not followed at once
        /// by a tick.
        /// </summary>
        private void SetNextInfoIndex()
        {
            _messageIndex++;
            if (_messageIndex >= _messages.Count)
            {
                _messageIndex = 0;
            }
            SetMessage(_messages[_messageIndex]);
            _messagesTimer.Stop();
            _messagesTimer.Start();
            _pageIndicator.SetIndicatorPosition(_messageIndex);
        }

        /// <summary>
        /// Steps back and wraps: index 0 becomes -1 and then Count-1, e.g. 2 for 3 messages. With
        /// an empty list the index would be -1 when indexing.
        /// </summary>
        private void SetPrevInfoIndex()
        {
            _messageIndex--;
            if (_messageIndex < 0)
            {
                _messageIndex = _messages.Count - 1;
            }
            SetMessage(_messages[_messageIndex]);
            _messagesTimer.Stop();
            _messagesTimer.Start();
            _pageIndicator.SetIndicatorPosition(_messageIndex);
        }



        /// <summary>
        /// Resets the number to 0 before the background licence read, so a read that throws leaves
        /// 0 and the continuation shows the demo state.
        /// </summary>
        private void SetCustomerData()
        {
            //set default srings on start
            _lblCustomerNumberTitle.Text = Resources.CustomerNumber + ":";
            _customerNumber = 0;
            Task.Factory.StartNew(() =>
            {
                _customerNumber = new ZenneliaLicence(true).CustomerId;
            }).ContinueWith(c => Invoke(new Action(() =>
            {
                // Either 0 or 13185 is shown as "Demo" with the licence request link and may open
                // the demo dialog; any other number is shown as digits and the demo message is
                // removed.
                if (_customerNumber == 13185 || _customerNumber == 0)
                {
                    _lblCustomerNumber.Text = "Demo";
                    _lblRequestLicence.Visible = true;
                    ShowDemoMessage(false);
                }
                else
                {
                    _lblCustomerNumber.Text = _customerNumber.ToString();
                    _lblRequestLicence.Visible = false;
                    DemoLicenceInfo.RemoveDemoMessage();
                }
                // Runs for each reload, so the support entries are removed once the licence
                // requires it.
                DisableTeamViewer(_customerNumber);
            })));
        }

        /// <summary>
        /// Emptying the row also removes the hidden buttons that would otherwise block re-adding a
        /// button of the same name.
        /// </summary>
        private void ClearUpdates()
        {
            stackpanel.Controls.Clear();
        }

        /// <summary>
        /// Reads all five stored statuses but acts only on those for the requested type; the Invoke
        /// lets worker-thread callers such as the DC completion reach the UI thread.
        /// </summary>
        private void CheckForUpdates(UpdateCheckType type)
        {
            this.Invoke(new Action(() =>
            {
                var patchUpdateStatus = Functions.GetZenneliaCuManagementInt("PatchStatus");
                var releaseUpdateStatus = Functions.GetZenneliaCuManagementInt("ReleaseStatus");
                var fsoUpdateStatus = Functions.GetZenneliaCuManagementInt("FSOStatus");
                var dcFoundationUpdateStatus = Functions.GetZenneliaCuManagementInt("DCFoundationStatus");
                var dcSoilUpdateStatus = Functions.GetZenneliaCuManagementInt("DCSoilStatus");

                if (type == UpdateCheckType.Release)
                {
                    if (releaseUpdateStatus == (int)ReleaseCheckStatus.UpdateAvailable)
                    {
                        SetReleaseNotification();
                    }
                    else
                    {
                        // Without a pending release update, a non-internal installation may still
                        // get the hint to activate its newest installed release.
                        if (!Settings.GetInternalStatus())
                        {
                            SetNewestReleaseNotActiveNotification();
                        }
                    }
                }
                if (type == UpdateCheckType.Patch && patchUpdateStatus == (int)PatchCheckResult.PatchesPreparedForInstallation)
                {
                    SetPatchNotification();
                }
                if (type == UpdateCheckType.Fso && fsoUpdateStatus == (int)InstallationStatus.UpdateRequired)
                {
                    SetFsoNotification();
                }

                if (type == UpdateCheckType.DC)
                {
                    if (dcFoundationUpdateStatus == (int)InstallationStatus.UpdateRequired)
                    {
                        SetDCNotification();
                    }
                    // Both DC parts share the button named "DC", so a second call finds the name
                    // and adds nothing.
                    if (dcSoilUpdateStatus == (int)InstallationStatus.UpdateRequired)
                    {
                        SetDCNotification();
                    }                        
                }   
            }));
            // Rebuilds the internet-status label after any new buttons so it stays last in the
            // row.
            Invoke(new Action(() => SetInformationMessages()));
        }

        /// <summary>
        /// The click hides the button and starts the DC installation; the button stays in the row
        /// hidden, so another "DC" button is not added until the row is cleared.
        /// </summary>
        private void SetDCNotification()
        {
            var action = new Action(StartDCInstallation);
            int iconSize = DpiScaling.GetScaledValue(IconSize);
            var icon = DpiScaling.ResizeImage(Resources.update_fso, iconSize, iconSize);
            var button = new Button
            {
                Name = "DC",
                Text = Resources.UpdateDC,
                AutoSize = true,
                BackColor = Color.White,
                ForeColor = Color.Black,
                TextAlign = ContentAlignment.MiddleRight,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderColor = Color.Gray, BorderSize = 0 },
                Font = new Font(Font.FontFamily, 9, FontStyle.Regular),
                Image = icon,
                ImageAlign = ContentAlignment.MiddleLeft,
                TextImageRelation = TextImageRelation.ImageBeforeText,
            };
            button.Click += (sender, args) =>
            {
                Invoke(new Action(() =>
                {
                    button.Visible = false;
                    action();
                }));
            };
            if (!stackpanel.Controls.ContainsKey(button.Name))
            {
                stackpanel.Controls.Add(button);
            }
        }

        /// <summary>
        /// Builds a download-then-install pair for each part whose stored status requires an
        /// update, foundation before soil, and runs them in an auto-executing monitor dialog.
        /// </summary>
        private void StartDCInstallation()
        {
            var dcFoundationStatus = Functions.GetZenneliaCuManagementInt("DCFoundationStatus");
            var dcSoilStatus = Functions.GetZenneliaCuManagementInt("DCSoilStatus");
            var actionList = new List<InstallAction>();
            
            if (dcFoundationStatus == (int)InstallationStatus.UpdateRequired)
            {
                actionList.Add(Release.GetInstallAction(ActionType.DownloadDcFoundation));
                actionList.Add(Release.GetInstallAction(ActionType.InstallDcFoundation));
            }

            if (dcSoilStatus == (int)InstallationStatus.UpdateRequired)
            {
                actionList.Add(Release.GetInstallAction(ActionType.DownloadDcSoil));
                actionList.Add(Release.GetInstallAction(ActionType.InstallDcSoil));
            }

            using (var installationMonitor = new InstallationMonitor())
            {
                installationMonitor.ReleaseName = Release.GetInstalledReleaseName();
                installationMonitor.ReleaseFolder = Directories.GetInstalledReleaseFolder();
                installationMonitor.Autoexec = true;
                installationMonitor.Actionlist = actionList;
                installationMonitor.ShowDialog();
            }

            Common.SetFormHeader(this);

            // The statuses are emptied after the dialog closes, whatever its outcome, so the same
            // results do not produce a new DC button.
            Functions.SetZenneliaCuManagement("DCFoundationStatus", string.Empty);
            Functions.SetZenneliaCuManagement("DCSoilStatus", string.Empty);
        }



        /// <summary>
        /// The button text gets " (intern)" for internal status; like the DC button it is hidden
        /// rather than removed after a click.
        /// </summary>
        private void SetFsoNotification()
        {
            var action = new Action(StartFsoInstallation);
            int iconSize = DpiScaling.GetScaledValue(IconSize);
            var icon = DpiScaling.ResizeImage(Resources.update_fso, iconSize, iconSize);
            var button = new Button
            {
                Name = "FSO",
                Text = Resources.InstallFSOUpdate,
                AutoSize = true,
                BackColor = Color.White,
                ForeColor = Color.Black,
                TextAlign = ContentAlignment.MiddleRight,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderColor = Color.Gray, BorderSize = 0 },
                Font = new Font(Font.FontFamily, 9, FontStyle.Regular),
                Image = icon,
                ImageAlign = ContentAlignment.MiddleLeft,
                TextImageRelation = TextImageRelation.ImageBeforeText,
            };
            if (Settings.GetInternalStatus())
            {
                button.Text += " (intern)";
            }
            button.Click += (sender, args) =>
            {
                Invoke(new Action(() =>
                {
                    button.Visible = false;
                    action();
                }));
            };
            if (!stackpanel.Controls.ContainsKey(button.Name))
            {
                stackpanel.Controls.Add(button);
            }
        }

        /// <summary>
        /// Sends the close message to the update notifier before starting the FSO check and
        /// installation, whose asynchronous call is not awaited here.
        /// </summary>
        private static void StartFsoInstallation()
        {
            UpdateFunctions.SendUpdateNotifierCloseMessage();
            var functions = new UpdateFunctions();
            functions.CheckAndInstallFsoAsync(false, true);
        }


        /// <summary>
        /// Unlike the other buttons, the patch button is removed on click instead of hidden, so
        /// StartPatchInstallation can add a new one through the name check if the installation is
        /// called off.
        /// </summary>
        private void SetPatchNotification()
        {
            var action = new Action(StartPatchInstallation);
            int iconSize = DpiScaling.GetScaledValue(IconSize);
            var icon = DpiScaling.ResizeImage(Resources.update_patch, iconSize, iconSize);
            var button = new Button
            {
                Name = "Patches",
                Text = Resources.InstallPatchesUpdate,
                AutoSize = true,
                BackColor = Color.White,
                ForeColor = Color.Black,
                TextAlign = ContentAlignment.MiddleRight,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderColor = Color.Gray, BorderSize = 0 },
                Font = new Font(Font.FontFamily, 9, FontStyle.Regular),
                Image = icon,
                ImageAlign = ContentAlignment.MiddleLeft,
                TextImageRelation = TextImageRelation.ImageBeforeText,
            };
            if (Settings.GetInternalStatus())
            {
                button.Text += " (intern)";
            }
            button.Click += (sender, args) =>
            {
                Invoke(new Action(() =>
                {
                    var addOnControls = stackpanel.Controls.Find("Patches", true);
                    if (addOnControls.Any())
                    {
                        foreach (var addOnControl in addOnControls)
                        {
                            stackpanel.Controls.Remove(addOnControl);
                        }
                    }
                    action();
                }));
            };
            if (!stackpanel.Controls.ContainsKey(button.Name))
            {
                stackpanel.Controls.Add(button);
            }
        }

        /// <summary>
        /// The wait cursor covers the process check; if programs are still open, or the patch list
        /// returns NothingToDo, the button is restored and nothing is installed.
        /// </summary>
        private void StartPatchInstallation()
        {
            Cursor = Cursors.WaitCursor;
            if (!CheckProcess.CheckAllClosedForPatchInstallation(ParentForm))
            {
                Cursor = Cursors.Default;
                SetPatchNotification();
                return;
            }
            Cursor = Cursors.Default;
            // A result of NothingToDo counts as backing out of the patch list and also restores
            // the button.
            if (Patches.ShowAvailable(this, Release.GetInstalledReleaseName(), true) == PatchInstallStatus.NothingToDo)
            {
                SetPatchNotification();
                return;
            }
            var actionList = new List<InstallAction> {Release.GetInstallAction(ActionType.PatchInstallation)};
            using (var installationMonitor = new InstallationMonitor())
            {
                installationMonitor.ReleaseName = Release.GetInstalledReleaseName(null);
                installationMonitor.ReleaseFolder = Directories.GetInstalledReleaseFolder();
                installationMonitor.Autoexec = true;
                installationMonitor.Actionlist = actionList;
                installationMonitor.ShowDialog();
            }
            // After the monitor closes the pending markers are emptied and PatchStatus set to 0,
            // so the patch branch of CheckForUpdates adds no button until a new check stores
            // PreparedForInstallation again.
            Common.SetFormHeader(this);
            Functions.SetZenneliaCuManagement("FSORequired", string.Empty);
            Functions.SetZenneliaCuManagement("PatchPending", string.Empty);
            Functions.SetZenneliaCuManagement("PatchStatus", 0);
        }

        /// <summary>
        /// Offers to activate the newest installed release when it differs from the active one; the
        /// list is read on a worker task and the continuation, which also runs off the UI thread,
        /// reads the release name and Invokes the button creation.
        /// </summary>
        private void SetNewestReleaseNotActiveNotification()
        {
            if (!NextRelease.ZenneliaInstallationSelected())
            {
                return;
            }
            var latestReleaseLabel = "";
            Task.Factory.StartNew(() =>
            {
                // Entries containing "-x86" are excluded; the rest are ordered descending as
                // strings and the first one is taken, a path to a file whose first line holds the
                // release name.
                latestReleaseLabel = InstallationsView.GetInstalledReleaseList(false).Where(c => !c.Contains("-x86")).OrderByDescending(c => c).FirstOrDefault();
            }).ContinueWith(c =>
            {
                if (!string.IsNullOrEmpty(latestReleaseLabel))
                {
                    var activeRelease = Release.GetInstalledReleaseName();
                    var whitelist = new List<string> { "alpha", "prerelease", "finalrelease" };
                    // An active release whose name contains alpha, prerelease or finalrelease, in
                    // any letter case, gets no activation hint.
                    if (whitelist.Any(r => activeRelease.ToLower().Contains(r)))
                    {
                        return;
                    }
                    var latestReleaseName = File.ReadAllLines(latestReleaseLabel).FirstOrDefault();
                    if (!string.IsNullOrEmpty(latestReleaseName) && activeRelease != latestReleaseName)
                    {
                        var action = new Action(() =>
                        {
                            // Answering No leaves everything as it is; the button was hidden on
                            // click and stays hidden.
                            if (
                                MessageBox.Show(
                                    string.Format(Resources.ActivateLatestRelease, activeRelease, latestReleaseName,
                                        latestReleaseName), "", MessageBoxButtons.YesNo) == DialogResult.No)
                            {
                                return;
                            }
                            var actionList = new List<InstallAction>();
                            var releaseFolder = System.IO.Path.Combine(Zennelia.Environment.InstallPath, latestReleaseName);
                            var sideInstallation = "";
                            var sideInstallationFolder = "";

                            IEnumerable<string> sideInstallations;
                            bool isSideInstallation = Zennelia.SideInstallation.GetSideInstallationsForReleaseName(latestReleaseName, out sideInstallations);
                            IEnumerable<string> activeSideInstallations;
                            bool wasSideInstallation = Zennelia.SideInstallation.GetSideInstallationsForReleaseName(activeRelease, out activeSideInstallations);

                            // If the new release has side installations, the active side
                            // installation is unregistered and the first one of the new release
                            // registered; otherwise, if only the active release had one, it is
                            // just unregistered. The release swap follows in both cases.
                            if (isSideInstallation && sideInstallations.Any())
                            {
                                sideInstallation = sideInstallations.First();
                                sideInstallationFolder = System.IO.Path.Combine(Zennelia.Environment.InstallPath, sideInstallation);
                                actionList.Add(Release.GetInstallAction(ActionType.UnregisterActiveReleaseSideInstallation));
                                actionList.Add(Release.GetInstallAction(ActionType.RegisterReleaseSideInstallation));
                            }
                            else if (wasSideInstallation && activeSideInstallations.Any())
                            {
                                sideInstallation = activeSideInstallations.First();
                                sideInstallationFolder = System.IO.Path.Combine(Zennelia.Environment.InstallPath, sideInstallation);
                                actionList.Add(Release.GetInstallAction(ActionType.UnregisterActiveReleaseSideInstallation));
                            }
                            actionList.Add(Release.GetInstallAction(ActionType.UnregisterActiveRelease));
                            actionList.Add(Release.GetInstallAction(ActionType.RegisterRelease));
                            using (var installationMonitor = new InstallationMonitor())
                            {
                                installationMonitor.ReleaseName = latestReleaseName;
                                installationMonitor.ReleaseNameSideInstallation = sideInstallation;
                                installationMonitor.ReleaseFolder = releaseFolder;
                                installationMonitor.ReleaseFolderSideInstallation = sideInstallationFolder;
                                installationMonitor.Autoexec = true;
                                installationMonitor.Actionlist = actionList;
                                installationMonitor.ShowDialog();
                            }
                        });
                        Invoke(new Action(() =>
                        {
                            int iconSize = DpiScaling.GetScaledValue(IconSize);
                            var icon = DpiScaling.ResizeImage(Resources.old_release, iconSize, iconSize);
                            var button = new Button
                            {
                                Name = "Activation",
                                Text = Resources.ActivateLatestReleaseUpdateText,
                                AutoSize = true,
                                BackColor = Color.White,
                                ForeColor = Color.Black,
                                TextAlign = ContentAlignment.MiddleRight,
                                FlatStyle = FlatStyle.Flat,
                                FlatAppearance = { BorderColor = Color.Gray, BorderSize = 0 },
                                Font = new Font(Font.FontFamily, 9, FontStyle.Regular),
                                Image = icon,
                                ImageAlign = ContentAlignment.MiddleLeft,
                                TextImageRelation = TextImageRelation.ImageBeforeText,
                            };
                            button.Click += (sender, args) =>
                            {
                                Invoke(new Action(() =>
                                {
                                    button.Visible = false;
                                    action();
                                }));
                            };
                            if (!stackpanel.Controls.ContainsKey(button.Name))
                            {
                                stackpanel.Controls.Add(button);
                            }
                        }));
                    }
                }
            });
        }

        /// <summary>
        /// The release button is hidden on click and starts the next-release installation, with the
        /// header refreshed when that installation reports completion.
        /// </summary>
        private void SetReleaseNotification()
        {
            var action = new Action(StartReleaseInstallation);
            int iconSize = DpiScaling.GetScaledValue(IconSize);
            var icon = DpiScaling.ResizeImage(Resources.update_release, iconSize, iconSize);
            var button = new Button
            {
                Name = "Release",
                Text = Resources.InstallReleaseUpdate,
                AutoSize = true,
                BackColor = Color.White,
                ForeColor = Color.Black,
                TextAlign = ContentAlignment.MiddleRight,
                FlatStyle = FlatStyle.Flat,
                FlatAppearance = { BorderColor = Color.Gray, BorderSize = 0 },
                Font = new Font(Font.FontFamily, 9, FontStyle.Regular),
                Image = icon,
                ImageAlign = ContentAlignment.MiddleLeft,
                TextImageRelation = TextImageRelation.ImageBeforeText,
            };
            button.Click += (sender, args) =>
            {
                Invoke(new Action(() =>
                {
                    button.Visible = false;
                    action();
                }));
            };
            if (!stackpanel.Controls.ContainsKey(button.Name))
            {
                stackpanel.Controls.Add(button);
            }
        }

        private void StartReleaseInstallation()
        {
            var functions = new UpdateFunctions
            {
                ReleaseInstallationCompleted = ReleaseInstallationCompleted
            };
            functions.InstallNextRelease(this);
        }

        private void ReleaseInstallationCompleted()
        {
            Common.SetFormHeader(this);
        }

        /// <summary>
        /// Lets code outside the form ask for an update check; the event is raised on the UI thread
        /// through Invoke.
        /// </summary>
        public void RequestUpdateCheck()
        {
            Invoke(new MethodInvoker(() =>
            {
                if (UpdateCheckRequested != null)
                {
                    UpdateCheckRequested.Invoke(this, EventArgs.Empty);
                }
            }));
        }

        /// <summary>
        /// Entry point for check results; CheckForUpdates does its own Invoke, so it can be called
        /// from any thread.
        /// </summary>
        public void UpdateCheckCompleted(UpdateCheckType type)
        {
            CheckForUpdates(type);
        }

        private void StartFcc()
        {
            // The follow-up call runs only when Common.StartFCC returns true.
            if (Common.StartFCC(null))
            {
                Common.CloseFsoAfterAllChecksDone(true);
            }
        }

        /// <summary>
        /// Each call also rebuilds the internet-status label, so after these three it ends up
        /// behind all update buttons.
        /// </summary>
        private void CheckAllUpdates()
        {
            CheckForUpdates(UpdateCheckType.Fso);
            CheckForUpdates(UpdateCheckType.Patch);
            CheckForUpdates(UpdateCheckType.Release);
        }

        /// <summary>
        /// Handles WM_COPYDATA itself and passes every other message to the base class; the
        /// copy-data message is not forwarded.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            if (message.Msg == NativeMethods.WM_COPYDATA)
            {
                try
                {
                    var strMsg = "";
                    var copyData = (NativeMethods.COPYDATASTRUCT)Marshal.PtrToStructure(message.LParam, typeof(NativeMethods.COPYDATASTRUCT));
                    // Only data tagged with the update-checker id is read as an ANSI string; with
                    // any other tag strMsg stays empty and neither command list below matches.
                    if (copyData.dwData == Constants.UpdateCheckerRemoteUpdateMessageId)
                    {
                       strMsg = Marshal.PtrToStringAnsi(copyData.lpData);
                       if (string.IsNullOrEmpty(strMsg)) return;
                    }

                    // The update commands mirror CheckStartOptions, with "/checkupdates" showing
                    // the stored results through CheckAllUpdates.
                    if (new List<string> {"/updaterelease", "/updatepatch", "/updatefso","/checkupdates"}.Contains(strMsg))
                    {
                        Control[] controls = null;
                        switch (strMsg)
                        {
                            case "/updaterelease":
                                controls = stackpanel.Controls.Find("Release", true);
                                StartReleaseInstallation();
                                break;
                            case "/updatepatch":
                                controls = stackpanel.Controls.Find("Patches", true);
                                if (controls.Any())
                                {
                                    foreach (var control in controls)
                                    {
                                        stackpanel.Controls.Remove(control);
                                    }
                                }
                                StartPatchInstallation();
                                break;
                            case "/updatefso":
                                controls = stackpanel.Controls.Find("FSO", true);
                                StartFsoInstallation();
                                break;
                            case "/checkupdates":
                                CheckAllUpdates();
                                break;
                        }
                        if (controls != null && controls.Any())
                        {
                            foreach (var control in controls)
                            {
                                stackpanel.Controls.Remove(control);
                            }
                        }
                    }

                    // These three options open the configuration dialog on the tab of the same
                    // name and reload customer data when it closes.
                    var installationOptions = new List<string> {"/service", "/database", "/settings"};
                    if (!string.IsNullOrEmpty(strMsg) && installationOptions.Contains(strMsg))
                    {
                        var configForm = new ZenneliaConfiguration
                        {
                            StartTab = strMsg
                        };
                        configForm.Closed += (o, args) => SetCustomerData();
                        configForm.ShowDialog(this);
                    }
                }
                catch (Exception ex)
                {
                    Default.Warning(ex.ToString());
                }
            }
            else
            {
                base.WndProc(ref message);
            }
        }

        private void StartForm_DragDrop(object sender, DragEventArgs e)
        {
            DoDragDrop();
        }

        /// <summary>
        /// The file is checked again because it can disappear between DragEnter and the drop; only
        /// a .ccr file is passed to the licence update, whose result is shown before customer data
        /// is reloaded.
        /// </summary>
        private void DoDragDrop()
        {
            if (string.IsNullOrEmpty(_draggedFile))
            {
                return;
            }
            if (!File.Exists(_draggedFile))
            {
                return;
            }
            if (System.IO.Path.GetExtension(_draggedFile).ToLowerInvariant() == ".ccr")
            {
                LicenseFunctions.Message(LicenseFunctions.UpdateAndInstallSystemLicense(_draggedFile, this), this);
                SetCustomerData();
                return;
            }
        }

        private void StartForm_DragEnter(object sender, DragEventArgs e)
        {
            DoDragEnter(e);
        }

        /// <summary>
        /// Only the first dropped file is looked at; it must exist and end in .ccr in any letter
        /// case, e.g. "Licence.CCR". Otherwise the drop is refused and _draggedFile is left
        /// unchanged.
        /// </summary>
        private void DoDragEnter(DragEventArgs e)
        {
            var lines = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            var firstLine = lines?.FirstOrDefault();
            if (string.IsNullOrEmpty(firstLine))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            if (!File.Exists(firstLine))
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            if (System.IO.Path.GetExtension(firstLine).ToLowerInvariant() != ".ccr")
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            _draggedFile = firstLine;
            e.Effect = DragDropEffects.Copy;
        }

        private void StartForm_DragLeave(object sender, EventArgs e)
        {
            DoDragLeave();
        }

        private void DoDragLeave()
        {
            _draggedFile = string.Empty;
        }

        /// <summary>
        /// The info panel allows drops and covers part of the form, so it forwards its drag events
        /// to the same helpers as the form.
        /// </summary>
        private void _panelInfos_DragDrop(object sender, DragEventArgs e)
        {
            DoDragDrop();
        }

        private void _panelInfos_DragEnter(object sender, DragEventArgs e)
        {
            DoDragEnter(e);
        }

        private void _panelInfos_DragLeave(object sender, EventArgs e)
        {
            DoDragLeave();
        }

        /// <summary>
        /// Each activation rebuilds the internet-status label, so a changed check level shows up
        /// when the user returns to the window.
        /// </summary>
        private void StartForm_Activated(object sender, EventArgs e)
        {
            SetInformationMessages();
        }

        /// <summary>
        /// A click on the licence request link opens the demo dialog even when the stored setting
        /// would not show it.
        /// </summary>
        private void _lblRequestLicence_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ShowDemoMessage(true);
        }
    }
}
