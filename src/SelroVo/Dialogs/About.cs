using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SelroVo.Installation;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Info-Dialog: Produkt, Version des Programms, aktive Release und Hersteller.
    /// </summary>
    public class About : Form
    {
        public About()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var company = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            var copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
            Text = "Über " + Properties.Resources.ZenneliaSoftware;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            ClientSize = new Size(380, 190);
            var logo = new PictureBox
            {
                Image = Properties.Resources.ZENNELIA_By_DORMERIO_Logo_Black,
                SizeMode = PictureBoxSizeMode.Zoom,
                Location = new Point(20, 15),
                Size = new Size(200, 50)
            };
            var info = new Label
            {
                Name = "_lblInfo",
                Location = new Point(20, 75),
                Size = new Size(340, 70),
                Text = Properties.Resources.ZenneliaSoftware + System.Environment.NewLine
                       + Properties.Resources.Version + " " + assembly.GetName().Version + System.Environment.NewLine
                       + "Release: " + Release.GetQualifiedReleaseName(null) + System.Environment.NewLine
                       + (copyright ?? company)
            };
            var ok = new Button
            {
                Text = "OK",
                DialogResult = DialogResult.OK,
                Location = new Point(285, 152),
                Size = new Size(75, 25)
            };
            Controls.AddRange(new Control[] { logo, info, ok });
            AcceptButton = ok;
            // OK serves as both the accept and the cancel button, so Enter and Escape both close
            // the dialog with OK.
            CancelButton = ok;
        }
    }
}
