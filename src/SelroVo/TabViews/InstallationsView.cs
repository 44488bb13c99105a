/*
 * Shows the installed releases in a list and lets the user activate, remove or inspect the
 * selected one. InitData fills the list from the label files that GetInstalledReleaseList finds
 * and tags each row with its release name; Selected reads that tag back for the button handlers.
 * Activate runs an InstallationMonitor with an unregister step and a register step, Remove starts
 * the admin program with the uninstall command, and both reload the list afterwards. The active
 * release is never activated again or removed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zennelia;
using SelroVo.Admin;
using SelroVo.Controls;
using SelroVo.Dialogs;
using SelroVo.Installation;
using SelroVo.Models;

namespace SelroVo.TabViews
{
    /// <summary>
    /// Seite "release" des Konfigurationsdialogs: die installierten Releases; eine andere Release
    /// aktivieren, eine nicht aktive entfernen (Admin-Programm "-uninstall"), ihre Angaben zeigen.
    /// </summary>
    public class InstallationsView : UserControl, IZenneliaUserControl
    {
        private readonly ListView _lvReleases;
        private readonly Label _lblInfo;

        public InstallationsView()
        {
            Name = "InstallationsView";
            BackColor = Color.White;
            Size = new Size(800, 500);
            _lvReleases = new ListView
            {
                Name = "_lvReleases", View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false,
                Location = new Point(12, 12), Size = new Size(776, 400), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            _lvReleases.Columns.Add("Release", 200);
            _lvReleases.Columns.Add("Ordner", 420);
            _lvReleases.Columns.Add("Status", 140);
            _lblInfo = new Label { Name = "_lblInfo", Location = new Point(12, 418), Size = new Size(776, 30), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            Controls.Add(_lvReleases);
            Controls.Add(_lblInfo);
            var buttons = new[]
            {
                CreateButton("_btnActivate", "Aktivieren", Activate),
                CreateButton("_btnRemove", "Entfernen", Remove),
                CreateButton("_btnInfo", "Info", ShowInfo)
            };
            // Buttons sit side by side 150 pixels apart, at x 12, 162 and 312.
            for (var i = 0; i < buttons.Length; i++)
            {
                buttons[i].Location = new Point(12 + i * 150, 456);
                Controls.Add(buttons[i]);
            }
            // The list is filled when the control loads, not in the constructor.
            Load += (s, e) => InitData();
        }

        /// <summary>
        /// Wraps the parameterless action in a Click handler, so all three buttons are built the
        /// same way.
        /// </summary>
        private ZenneliaButton CreateButton(string name, string text, Action action)
        {
            var button = new ZenneliaButton
            {
                Name = name, Text = text, Size = new Size(140, 30), BackColor = Color.FromArgb(13, 94, 164), ForeColor = Color.White,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left
            };
            button.Click += (s, e) => action();
            return button;
        }

        /// <summary>
        /// Die Label-Dateien (Label.ID) der installierten Releases im Installationsverzeichnis; der
        /// Ordner ist der Name der Release, die erste Zeile der Datei ebenso. Ohne
        /// includeSideInstallations fehlen die Nebeninstallationen der Releases.
        /// </summary>
        public static List<string> GetInstalledReleaseList(bool includeSideInstallations)
        {
            var labels = new List<string>();
            var installPath = Zennelia.Environment.InstallPath;
            // Without an existing install path the result is an empty list, never null.
            if (string.IsNullOrEmpty(installPath) || !Directory.Exists(installPath))
            {
                return labels;
            }
            var sideInstallations = new List<string>();
            foreach (var folder in Directory.GetDirectories(installPath))
            {
                var label = Path.Combine(folder, Constants.LabelFileInstallation);
                // Folders without a label file are not counted as releases.
                if (!File.Exists(label))
                {
                    continue;
                }
                labels.Add(label);
                // Side installations are collected per release folder name, and only when they are
                // to be excluded.
                if (!includeSideInstallations
                    && SideInstallation.GetSideInstallationsForReleaseName(Path.GetFileName(folder), out var sides))
                {
                    sideInstallations.AddRange(sides);
                }
            }
            // Filtering happens after the loop, because a side installation may be listed before
            // the release that names it. The match uses the folder name of each label file.
            return labels.Where(l => !sideInstallations.Contains(Path.GetFileName(Path.GetDirectoryName(l)))).ToList();
        }

        public void InitData()
        {
            var active = Release.GetInstalledReleaseName();
            _lvReleases.Items.Clear();
            // Side installations are included here. Sorting by label path orders the rows by
            // folder name within the one install path.
            foreach (var label in GetInstalledReleaseList(true).OrderBy(l => l))
            {
                var folder = Path.GetDirectoryName(label);
                var name = Path.GetFileName(folder);
                // Only side installations of the active release are marked. Those of other
                // releases get an empty status.
                var status = name == active ? "aktiv"
                    : SideInstallation.GetSideInstallationsForReleaseName(active, out var sides) && sides.Contains(name) ? "Nebeninstallation" : string.Empty;
                // Tag holds the release name that Selected returns.
                _lvReleases.Items.Add(new ListViewItem(new[] { name, folder, status }) { Tag = name });
            }
            // More than four rows show the old-installations hint: five rows show it, four do not.
            _lblInfo.Text = _lvReleases.Items.Count > 4 ? Properties.Resources.OldInstallationsFoundMessage : string.Empty;
        }

        public string GetTitle()
        {
            return Properties.Resources.ReleaseSettingsTitle;
        }

        /// <summary>
        /// Null when no row is selected, which every handler treats as nothing to do.
        /// </summary>
        private string Selected => _lvReleases.SelectedItems.Count > 0 ? (string)_lvReleases.SelectedItems[0].Tag : null;

        private void Activate()
        {
            var release = Selected;
            if (string.IsNullOrEmpty(release) || release == Release.GetInstalledReleaseName())
            {
                return;
            }
            using (var installationMonitor = new InstallationMonitor())
            {
                installationMonitor.ReleaseName = release;
                installationMonitor.ReleaseFolder = IO.Directories.GetInstallationFolder(release);
                installationMonitor.Autoexec = true;
                // The active release is unregistered before the selected one is registered.
                installationMonitor.Actionlist = new List<InstallAction>
                {
                    Release.GetInstallAction(ActionType.UnregisterActiveRelease),
                    Release.GetInstallAction(ActionType.RegisterRelease)
                };
                // The dialog is modal, so the list is refreshed only after it closes.
                installationMonitor.ShowDialog(this);
            }
            InitData();
        }

        private void Remove()
        {
            var release = Selected;
            // Die aktive Release bleibt; entfernt wird nur eine andere.
            if (string.IsNullOrEmpty(release) || release == Release.GetInstalledReleaseName())
            {
                return;
            }
            if (MessageBox.Show(this, release + ": " + Properties.Resources.DeleteNow + "?", GetTitle(), MessageBoxButtons.YesNo) != DialogResult.Yes)
            {
                return;
            }
            // An exit code of 0 is taken as success. Any other value is shown as an error.
            var exitCode = Commands.StartAdminProgram(release, IO.Directories.GetInstallationFolder(release), Command.UninstallCommand, null, null, true);
            // InitData resets the info label, so the result message is set after it to stay
            // visible.
            InitData();
            _lblInfo.Text = release + ": " + (exitCode == 0 ? Properties.Resources.FolderDeleted : "Fehler " + exitCode);
        }

        private void ShowInfo()
        {
            var release = Selected;
            if (!string.IsNullOrEmpty(release))
            {
                Release.ShowReleaseInfo(this, release);
            }
        }
    }
}
