/*
 * Shows a fixed demo-licence notice with a single OK button. RemoveDemoMessage switches the
 * per-user display flag off.
 */
using System.Drawing;
using System.Windows.Forms;
using SelroVo.Registry;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Hinweis auf die Demolizenz; er erscheint, solange HKCU "ShowDemoMessage" 1 ist.
    /// </summary>
    public class DemoLicenceInfo : Form
    {
        public DemoLicenceInfo()
        {
            Text = Properties.Resources.ZenneliaSoftware;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 120);
            MaximizeBox = MinimizeBox = false;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(308, 84), Size = new Size(80, 26) };
            Controls.AddRange(new Control[]
            {
                new Label
                {
                    Text = "Zennelia läuft mit einer Demolizenz. Für die Vollversion installieren Sie bitte Ihre Lizenzdatei (*.CCR) " +
                           "oder fordern Sie eine Lizenz an.",
                    Location = new Point(12, 12), Size = new Size(376, 60)
                },
                ok
            });
            AcceptButton = ok;
        }

        public static void RemoveDemoMessage()
        {
            // Writes 0 to the current-user value. The form never reads this value, so deciding
            // whether to show the notice is left to the caller.
            Functions.SetZenneliaCuSettings(Constants.RegItemLicenceShowDemoMessage, 0);
        }
    }
}
