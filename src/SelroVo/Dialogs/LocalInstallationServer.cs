/*
 * Edits the per-user local download folder and its on/off flag in the Zennelia management registry
 * area through a modal dialog. The constructor loads both values into a check box and a text box,
 * and the browse button only fills the text box. OK runs Save, which checks the folder, writes
 * both values, closes the dialog and then raises the static change event so listeners can reread
 * the settings.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SelroVo.Registry;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Lokales Downloadverzeichnis (Installationsserver im Netz oder Ordner) für Releases, Patches und
    /// Updates: HKCU Management DownloadLocal und DownloadLocalEnabled, die der Download liest. Nach
    /// einer Änderung wird LocalInstallationServerChanged ausgelöst.
    /// </summary>
    public class LocalInstallationServer : Form
    {
        public static event EventHandler LocalInstallationServerChanged;

        private readonly CheckBox _cbEnabled;
        private readonly TextBox _tbFolder;

        public LocalInstallationServer()
        {
            Text = Properties.Resources.LocalReleaseFolder;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 130);
            _cbEnabled = new CheckBox
            {
                Name = "_cbEnabled",
                Text = "Lokales Downloadverzeichnis verwenden",
                Location = new Point(15, 15),
                AutoSize = true,
                Checked = Functions.GetZenneliaCuManagementInt(Constants.RegItemDownloadLocalEnabled) == 1
            };
            _tbFolder = new TextBox
            {
                Name = "_tbFolder",
                Location = new Point(15, 45),
                Size = new Size(390, 23),
                Text = Functions.GetZenneliaCuManagement(Constants.RegItemDownloadLocal) ?? ""
            };
            var browse = new Button { Text = "...", Location = new Point(410, 44), Size = new Size(35, 25) };
            browse.Click += (sender, args) =>
            {
                // The picker starts at the typed path; cancelling it leaves the text box
                // unchanged.
                using (var dialog = new FolderBrowserDialog { SelectedPath = _tbFolder.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        _tbFolder.Text = dialog.SelectedPath;
                    }
                }
            };
            var ok = new Button { Text = "OK", Location = new Point(290, 92), Size = new Size(75, 25) };
            // OK has no DialogResult of its own, so the dialog stays open when Save rejects the
            // folder.
            ok.Click += (sender, args) => Save();
            var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Location = new Point(370, 92), Size = new Size(75, 25) };
            Controls.AddRange(new Control[] { _cbEnabled, _tbFolder, browse, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void Save()
        {
            // Trimmed so surrounding spaces are neither checked nor stored; an empty or
            // whitespace-only entry fails Directory.Exists when the box is checked.
            var folder = _tbFolder.Text.Trim();
            if (_cbEnabled.Checked && !Directory.Exists(folder))
            {
                MessageBox.Show(this, string.Format(Properties.Resources.DirectoryNotFound, folder));
                return;
            }
            // When the box is unchecked the folder is cleared to an empty string rather than kept.
            Functions.SetZenneliaCuManagement(Constants.RegItemDownloadLocal, _cbEnabled.Checked ? folder : "");
            Functions.SetZenneliaCuManagement(Constants.RegItemDownloadLocalEnabled, _cbEnabled.Checked ? 1 : 0);
            DialogResult = DialogResult.OK;
            // Raised after DialogResult is set, so listeners see the already saved registry
            // values.
            LocalInstallationServerChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
