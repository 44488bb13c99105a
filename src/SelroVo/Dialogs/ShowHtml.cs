/*
 * Shows an HTML text as plain text in a read-only box. It can optionally add an install button
 * that closes the dialog with OK, while the other button closes it with Cancel.
 */
using System.Drawing;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Zeigt einen HTML-Text (Patchinformationen) als Text; mit askForInstallation beendet "Installieren"
    /// den Dialog mit OK.
    /// </summary>
    public class ShowHtml : Form
    {
        private readonly TextBox _text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };

        public ShowHtml(bool askForInstallation)
        {
            // With Manual, the form opens at whatever Location it is given rather than centred.
            StartPosition = FormStartPosition.Manual;
            // RightToLeft flow puts the first-added close button at the right edge and the install
            // button to its left.
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var close = new Button { Text = askForInstallation ? "Abbrechen" : "Schließen", DialogResult = DialogResult.Cancel, AutoSize = true };
            buttons.Controls.Add(close);
            if (askForInstallation)
                buttons.Controls.Add(new Button { Text = Properties.Resources.Install, DialogResult = DialogResult.OK, AutoSize = true });
            // The fill control is added before the bottom panel. The later-added panel is docked
            // first, and the text box then fills the space above it.
            Controls.Add(_text);
            Controls.Add(buttons);
            CancelButton = close;
        }

        public string webInfotext
        {
            // Returns the converted plain text, not the HTML that was assigned.
            get => _text.Text;
            set
            {
                // Drops head and style blocks with their contents. Singleline lets "." span line
                // breaks, and the lazy ".*?" stops at the first closing tag.
                var text = Regex.Replace(value ?? string.Empty, @"<head>.*?</head>|<style>.*?</style>", string.Empty, RegexOptions.Singleline | RegexOptions.IgnoreCase);
                // Opening, closing or self-closing br, p and hr tags become line breaks before the
                // other tags are removed.
                text = Regex.Replace(text, @"<\s*/?\s*(br|p|hr)\s*/?\s*>", "\r\n", RegexOptions.IgnoreCase);
                // For example, "<p>a &amp; b</p>" becomes "\r\na & b\r\n" and then "a & b" after
                // decoding and Trim.
                _text.Text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Trim();
            }
        }
    }
}
