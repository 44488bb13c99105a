/*
 * Asks what to do about a missing working folder. Keep closes the dialog with DialogResult.Yes.
 * Choosing a folder stores it in NewRootPath and closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Der Arbeitsordner aus HKLM "RootPath" fehlt: beibehalten (Yes) oder einen neuen wählen (OK, NewRootPath).
    /// </summary>
    public class CheckRootFolder : Form
    {
        public string NewRootPath { get; private set; }

        public CheckRootFolder(string rootPath)
        {
            Text = Properties.Resources.ZenneliaSoftware;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(460, 130);
            MaximizeBox = MinimizeBox = false;
            var label = new Label
            {
                Text = string.Format(Properties.Resources.DirectoryNotFound, rootPath) + System.Environment.NewLine +
                       "Ordner beibehalten oder einen neuen Arbeitsordner wählen?",
                Location = new Point(12, 12),
                Size = new Size(436, 60)
            };
            var keep = new Button { Text = "Beibehalten", DialogResult = DialogResult.Yes, Location = new Point(226, 90), Size = new Size(100, 28) };
            var choose = new Button { Text = "Neuer Ordner...", Location = new Point(336, 90), Size = new Size(112, 28) };
            // Setting DialogResult closes the modal dialog. A cancelled folder browser returns
            // early, leaving the dialog open and NewRootPath unchanged.
            choose.Click += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog(this) != DialogResult.OK)
                        return;
                    NewRootPath = dialog.SelectedPath;
                    DialogResult = DialogResult.OK;
                }
            };
            Controls.AddRange(new Control[] { label, keep, choose });
            // Enter keeps the folder. Closing through the caption button gives Cancel with
            // NewRootPath still null.
            AcceptButton = keep;
        }
    }
}
