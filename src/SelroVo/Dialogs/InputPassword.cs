/*
 * Prompts for a masked password, whose result is read through InputFromUser after ShowDialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Abfrage des Hotline-Passworts (Tageskennwort; RequestedDay verschiebt den Tag).
    /// </summary>
    public class InputPassword : Form
    {
        private readonly TextBox _input = new TextBox { UseSystemPasswordChar = true, Location = new Point(12, 36), Size = new Size(256, 22) };

        public InputPassword()
        {
            Text = Properties.Resources.ZenneliaSoftware;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(280, 104);
            MaximizeBox = MinimizeBox = false;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(96, 68), Size = new Size(80, 26) };
            var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Location = new Point(188, 68), Size = new Size(80, 26) };
            Controls.AddRange(new Control[] { new Label { Text = "Passwort der Hotline:", Location = new Point(12, 12), AutoSize = true }, _input, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Only stored here; nothing in this form reads it.
        /// </summary>
        public int RequestedDay { get; set; }

        /// <summary>
        /// Returns the trimmed text only after OK. Cancel, Escape or the caption close button give
        /// null, while OK on an empty box gives an empty string.
        /// </summary>
        public string InputFromUser => DialogResult == DialogResult.OK ? _input.Text.Trim() : null;
    }
}
