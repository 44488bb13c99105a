/*
 * Displays a running indicator for a background check and switches to its result text once
 * SetMessage is called. The label, marquee bar and disabled OK button are built in the
 * constructor, so SetMessage works before or after the window is shown.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Zeigt "wird ausgeführt", bis das Ergebnis einer Hintergrundprüfung mit SetMessage eintrifft
    /// (auch schon vor dem Anzeigen möglich); ein Fehler erscheint rot.
    /// </summary>
    public class ProgressResultWindow : Form
    {
        private readonly Label _lblMessage;
        private readonly ProgressBar _progress;
        private readonly Button _btnOk;

        public ProgressResultWindow()
        {
            Text = Properties.Resources.ZenneliaConfiguration;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            BackColor = Color.White;
            ClientSize = new Size(420, 170);
            _lblMessage = new Label { Name = "_lblMessage", Text = "Wird ausgeführt ...", Location = new Point(12, 12), Size = new Size(396, 90) };
            _progress = new ProgressBar { Name = "_progress", Style = ProgressBarStyle.Marquee, Location = new Point(12, 106), Size = new Size(396, 14) };
            // Disabled until a result arrives, so the dialog cannot be confirmed while the check
            // is running.
            _btnOk = new Button { Name = "_btnOk", Text = "OK", DialogResult = DialogResult.OK, Enabled = false, Location = new Point(328, 132), Size = new Size(80, 26) };
            Controls.AddRange(new Control[] { _lblMessage, _progress, _btnOk });
            AcceptButton = _btnOk;
        }

        /// <summary>
        /// Touches the controls directly, so once the window is shown it must be called on the UI
        /// thread.
        /// </summary>
        public void SetMessage(string text, bool isFailure)
        {
            _lblMessage.Text = text;
            _lblMessage.ForeColor = isFailure ? Color.Firebrick : Color.DarkGreen;
            // Hiding the marquee bar marks the check as finished.
            _progress.Visible = false;
            _btnOk.Enabled = true;
        }
    }
}
