/*
 * Copies every file of the installed release folder into a subfolder named after the release below
 * the chosen target. It then writes the release name into the marker file at the target root.
 * Backup checks both folders on the UI thread and copies on a worker task, which advances the bar
 * through BeginInvoke. A continuation then re-enables the button and shows either the error or the
 * destination folder.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelroVo.Helper;
using SelroVo.Installation;
using SelroVo.IO;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Sichert die aktive Release auf einen Stick (oder einen anderen Ordner): Ordner der Release
    /// unter ihrem Namen und die Kennungsdatei "ZenneliaSync.Controlled.txt" im Ziel, an der die
    /// Verwaltung das Installationsmedium erkennt.
    /// </summary>
    public class BackupInstallationStick : Form
    {
        private readonly TextBox _tbTarget;
        private readonly ProgressBar _progress;
        private readonly Label _lblStatus;
        private readonly Button _btnStart;

        public BackupInstallationStick()
        {
            Text = Properties.Resources.BackupStick;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 160);
            // GetRemovableDisk may return null, which leaves the box empty for the user to fill.
            _tbTarget = new TextBox { Name = "_tbTarget", Text = Common.GetRemovableDisk() ?? string.Empty, Location = new Point(12, 14), Size = new Size(366, 22) };
            var browse = new Button { Name = "_btnBrowse", Text = "...", Location = new Point(388, 12), Size = new Size(80, 26) };
            _progress = new ProgressBar { Name = "_progress", Step = 1, Location = new Point(12, 50), Size = new Size(456, 16) };
            _lblStatus = new Label { Name = "_lblStatus", Location = new Point(12, 74), Size = new Size(456, 40) };
            _btnStart = new Button { Name = "_btnStart", Text = "Sichern", Location = new Point(296, 124), Size = new Size(84, 26) };
            var close = new Button { Text = "Schließen", DialogResult = DialogResult.Cancel, Location = new Point(388, 124), Size = new Size(80, 26) };
            browse.Click += (s, e) =>
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = _tbTarget.Text })
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        _tbTarget.Text = dialog.SelectedPath;
                    }
                }
            };
            _btnStart.Click += (s, e) => Backup();
            Controls.AddRange(new Control[] { _tbTarget, browse, _progress, _lblStatus, _btnStart, close });
            CancelButton = close;
        }

        private void Backup()
        {
            var release = Release.GetInstalledReleaseName();
            var source = Directories.GetInstalledReleaseFolder();
            var target = _tbTarget.Text.Trim();
            // A missing folder stops here with its message, before anything is disabled, so the
            // user can correct the path and try again.
            if (string.IsNullOrEmpty(source) || !Directory.Exists(source))
            {
                _lblStatus.Text = string.Format(Properties.Resources.DirectoryNotFound, source);
                return;
            }
            if (string.IsNullOrEmpty(target) || !Directory.Exists(target))
            {
                _lblStatus.Text = string.Format(Properties.Resources.DirectoryNotFound, target);
                return;
            }
            _btnStart.Enabled = false;
            // The file list is taken once, before copying begins. Maximum is at least 1, so an
            // empty folder still gives a valid bar. Step is 1, so each PerformStep counts one
            // file.
            var files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
            _progress.Maximum = Math.Max(files.Length, 1);
            _progress.Value = 0;
            var destination = Path.Combine(target, release);
            Task.Factory.StartNew(() =>
            {
                foreach (var file in files)
                {
                    // The path below the source folder is kept, so source\bin\a.dll goes to
                    // target\<release>\bin\a.dll. Leading separators are trimmed so Path.Combine
                    // does not treat the rest as rooted. Existing files are overwritten.
                    var dest = Path.Combine(destination, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar, '\\'));
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    File.Copy(file, dest, true);
                    BeginInvoke(new Action(() => _progress.PerformStep()));
                }
                // The marker file is written only after every copy succeeded. An exception in any
                // copy skips it and faults the task.
                File.WriteAllText(Path.Combine(target, Constants.LocalServerCheckFile), release);
            }).ContinueWith(t => BeginInvoke(new Action(() =>
            {
                _btnStart.Enabled = true;
                _lblStatus.Text = t.IsFaulted ? t.Exception.GetBaseException().Message : Properties.Resources.SeeFolder + destination;
            })));
        }
    }
}
