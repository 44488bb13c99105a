/*
 * Lists every *.cfg file below the user folder in a checked list, with all entries checked at
 * first. It deletes the checked ones on request and then rebuilds the list from disk. The folder
 * is fixed when the dialog is built, and list entries are paths relative to it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Konfigurationsdateien (*.cfg) der Programme im Benutzerordner: die angehakten werden gelöscht,
    /// die Programme legen sie beim nächsten Start neu an.
    /// </summary>
    public class ZenneliaCFGFiles : Form
    {
        private readonly CheckedListBox _lstFiles;
        private readonly Label _lblInfo;
        /// <summary>
        /// Root folder. Every list entry is relative to it and is joined back to it before
        /// deletion.
        /// </summary>
        private readonly string _folder;

        public ZenneliaCFGFiles()
        {
            _folder = Zennelia.Environment.UserPathCU;
            Text = Properties.Resources.DeleteZenneliaCfgFiles;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(460, 340);
            _lblInfo = new Label { Name = "_lblInfo", Location = new Point(12, 12), Size = new Size(436, 32) };
            _lstFiles = new CheckedListBox { Name = "_lstFiles", CheckOnClick = true, Location = new Point(12, 48), Size = new Size(436, 240) };
            var delete = new Button { Name = "_btnDelete", Text = Properties.Resources.DeleteNow, Location = new Point(276, 302), Size = new Size(84, 26) };
            var close = new Button { Name = "_btnClose", Text = "Schließen", DialogResult = DialogResult.Cancel, Location = new Point(366, 302), Size = new Size(84, 26) };
            delete.Click += (s, e) => DeleteChecked();
            Controls.AddRange(new Control[] { _lblInfo, _lstFiles, delete, close });
            CancelButton = close;
            // Fills the list during construction, so the label already shows either the folder or
            // the not-found message.
            LoadFiles();
        }

        private void LoadFiles()
        {
            // Cleared first, so a reload after deletion shows only the files that are still there.
            _lstFiles.Items.Clear();
            if (string.IsNullOrEmpty(_folder) || !Directory.Exists(_folder))
            {
                _lblInfo.Text = string.Format(Properties.Resources.DirectoryNotFound, _folder);
                return;
            }
            // Searches subfolders as well and sorts the full paths, so files appear grouped by
            // folder.
            foreach (var file in Directory.GetFiles(_folder, "*.cfg", SearchOption.AllDirectories).OrderBy(f => f))
            {
                // Cuts off the folder prefix and leading separators and adds the entry already
                // checked. For example, folder "C:\U" and file "C:\U\a\b.cfg" give "a\b.cfg".
                _lstFiles.Items.Add(file.Substring(_folder.Length).TrimStart(Path.DirectorySeparatorChar, '\\'), true);
            }
            _lblInfo.Text = Properties.Resources.SeeFolder + _folder;
        }

        private void DeleteChecked()
        {
            // Iterates CheckedItems without changing the list. The list is only rebuilt after the
            // loop, because clearing it while enumerating would fail.
            foreach (string name in _lstFiles.CheckedItems)
            {
                if (!IO.Files.DeleteWithRetry(Path.Combine(_folder, name)))
                {
                    // Each failed file gets its own message box, and deletion goes on with the
                    // next file.
                    MessageBox.Show(this, name + ": " + Properties.Resources.PossiblyRightsMissing);
                }
            }
            LoadFiles();
        }
    }
}
