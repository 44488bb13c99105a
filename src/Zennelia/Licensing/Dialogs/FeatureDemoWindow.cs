using System;
using System.Drawing;
using System.Windows.Forms;
using Zennelia.Licensing.Dialogs.Properties;

namespace Zennelia.Licensing.Dialogs
{
    /// <summary>
    /// Hinweis, dass ein Zusatzmodul nur als Demo läuft, mit der verbleibenden Demozeit.
    /// </summary>
    internal class FeatureDemoWindow : Form
    {
        internal FeatureDemoWindow(string featureName, TimeSpan remaining)
        {
            Text = featureName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 160);

            string time = remaining.TotalDays >= 1
                ? Resources.DemoVersionDays + (int)remaining.TotalDays + " " + Resources.Days + " " + Resources.Remaining
                : Resources.DemoVersionHours + " " + Math.Max(0, (int)remaining.TotalHours) + " " + Resources.Hours;
            Controls.Add(new Label { Text = string.Format(Resources.FeatureDemoTitle, featureName), Location = new Point(12, 12), Size = new Size(396, 70) });
            Controls.Add(new Label { Name = "Remaining", Text = time, Location = new Point(12, 88), Size = new Size(396, 20) });
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 122), Size = new Size(75, 25) };
            var cancel = new Button { Text = Resources.Cancel, DialogResult = DialogResult.Cancel, Location = new Point(333, 122), Size = new Size(75, 25) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
