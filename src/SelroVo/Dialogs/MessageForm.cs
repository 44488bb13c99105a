/*
 * Shows a fixed-size, centred message window that closes itself after a given number of
 * milliseconds.
 */
using System.Drawing;
using System.Windows.Forms;
using SelroVo.Helper;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Kurze Meldung, die sich nach der angegebenen Zeit selbst schließt.
    /// </summary>
    public class MessageForm : Form
    {
        private readonly int _closeAfterMs;

        public MessageForm(string message, string title, int closeAfterMs)
        {
            // Kept until OnShown, because the close delay is measured from when the form appears,
            // not from construction.
            _closeAfterMs = closeAfterMs;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            ClientSize = new Size(320, 90);
            Controls.Add(new Label
            {
                Name = "_lblMessage",
                Text = message,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(Font.FontFamily, 10, FontStyle.Regular)
            });
        }

        protected override void OnShown(System.EventArgs e)
        {
            base.OnShown(e);
            // Hands Close and this form to DelayedActions.Execute together with the stored delay;
            // the base handler runs first so Shown subscribers still fire.
            DelayedActions.Execute(_closeAfterMs, Close, this);
        }
    }
}
