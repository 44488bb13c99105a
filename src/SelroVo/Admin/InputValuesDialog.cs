/*
 * Builds a dialog with one label and one text box per entry in names, stacked 30 pixels apart, and
 * OK and Cancel buttons below the last row. The caller creates it, shows it, and then reads each
 * entry back by position through GetValue. The boxes keep the order of names.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Admin
{
    /// <summary>
    /// Eingabe einiger Werte untereinander (Admin-Programm: Proxyeinstellungen "-proxy",
    /// Dienstanmeldung "-setservicepassword"). Ein Feld, dessen Name mit "*" endet, verdeckt die Eingabe.
    /// </summary>
    public class InputValuesDialog : Form
    {
        private readonly TextBox[] _boxes;

        public InputValuesDialog(string title, string[] names, string[] values)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            _boxes = new TextBox[names.Length];
            for (var i = 0; i < names.Length; i++)
            {
                // A trailing asterisk marks a masked field. It is removed from the label text, and
                // the box shows system password characters instead of the input.
                var secret = names[i].EndsWith("*");
                Controls.Add(new Label { Text = names[i].TrimEnd('*'), Location = new Point(12, 15 + i * 30), Size = new Size(130, 20) });
                _boxes[i] = new TextBox
                {
                    Name = "Value" + i, Location = new Point(145, 12 + i * 30), Size = new Size(220, 20),
                    Text = values != null && i < values.Length ? values[i] : string.Empty, UseSystemPasswordChar = secret
                };
                Controls.Add(_boxes[i]);
            }
            // The buttons sit below the last row. For two names, top is 18 + 60 = 78 and the
            // client height becomes 78 + 36 = 114.
            var top = 18 + names.Length * 30;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(200, top), Size = new Size(80, 24) };
            var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Location = new Point(285, top), Size = new Size(80, 24) };
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter presses OK and Escape presses Cancel, and each closes the dialog with its
            // DialogResult.
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(377, top + 36);
        }

        /// <summary>
        /// Returns the trimmed text of the box at index, in the order of names. An index outside
        /// that range throws.
        /// </summary>
        public string GetValue(int index) => _boxes[index].Text.Trim();
    }
}
