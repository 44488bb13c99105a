using System;
using System.Drawing;
using System.Windows.Forms;
using Zennelia.Licensing.Dialogs.Properties;

namespace Zennelia.Licensing.Dialogs
{
    /// <summary>
    /// Meldung "Dongle entfernt". OK beendet nach Rückfrage das Programm (DialogResult.OK); wird der Dongle wieder
    /// angeschlossen und die Lizenz erneut bestätigt, schließt der Dialog mit DialogResult.Retry.
    /// </summary>
    internal class InvalidatedDialogForm : Form
    {
        private readonly Label _message;

        internal InvalidatedDialogForm(string message)
        {
            Text = message;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 150);

            _message = new Label { Text = Resources.DongleRemovedResultText, Location = new Point(12, 12), Size = new Size(396, 90) };
            var ok = new Button { Text = "OK", Location = new Point(333, 112), Size = new Size(75, 25) };
            ok.Click += Ok_Click;
            Controls.Add(_message);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        private void Ok_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, Resources.QuitDongleConfirmation, Text, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                DialogResult = DialogResult.OK;
            }
        }

        internal void LicenceVerifierOnLicenceReValidated(bool ok, string message)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(new Action(() => LicenceVerifierOnLicenceReValidated(ok, message)));
                return;
            }

            _message.Text = message;
            if (ok && Visible)
            {
                DialogResult = DialogResult.Retry;
            }
        }
    }
}
