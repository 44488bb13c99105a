/*
 * Asks which parts of the next downloaded release to install and exposes the choices as read-only
 * properties for the caller after ShowDialog. The release name is read once in the constructor and
 * decides both the label text and whether Install is enabled. Only the two DC choices are
 * remembered in the user settings, written when the form closes with OK; Zennelia and help files
 * start checked every time. The static ZenneliaInstallationSelected reads those stored DC flags
 * again to tell a DC-only setup apart.
 */
using System.Drawing;
using System.Windows.Forms;
using SelroVo.IO;
using SelroVo.Registry;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Auswahl für die Installation der nächsten Release: Zennelia, Hilfedateien, DC-Programme.
    /// </summary>
    public class NextRelease : Form
    {
        private readonly CheckBox _zennelia = new CheckBox { Text = "Zennelia installieren", Checked = true, Location = new Point(12, 40), AutoSize = true };
        private readonly CheckBox _help = new CheckBox { Text = "Hilfedateien herunterladen", Checked = true, Location = new Point(12, 64), AutoSize = true };
        private readonly CheckBox _dcFoundation = new CheckBox { Text = "DC-Grundbaustatik installieren", Location = new Point(12, 88), AutoSize = true };
        private readonly CheckBox _dcSoil = new CheckBox { Text = "DC-Bodenmechanik installieren", Location = new Point(12, 112), AutoSize = true };

        public NextRelease()
        {
            // Read before the controls are built because the Install button and the release label
            // depend on it.
            NextReleaseName = Installation.Release.GetNextReleaseNameFromDownload();
            Text = Properties.Resources.ZenneliaSoftware;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 184);
            MaximizeBox = MinimizeBox = false;
            _dcFoundation.Checked = Functions.GetZenneliaCuSettingsInt(Constants.RegInstallDcFoundation) == 1;
            _dcSoil.Checked = Functions.GetZenneliaCuSettingsInt(Constants.RegInstallDcSoil) == 1;
            // Disabled when no next release name was found, so the dialog cannot be confirmed
            // without one.
            var ok = new Button { Text = Properties.Resources.Install, DialogResult = DialogResult.OK, Location = new Point(160, 144), Size = new Size(90, 28), Enabled = !string.IsNullOrEmpty(NextReleaseName) };
            var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Location = new Point(258, 144), Size = new Size(90, 28) };
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Release: " + (NextReleaseName ?? Properties.Resources.ReleaseInformationNotFound), Location = new Point(12, 12), AutoSize = true },
                _zennelia, _help, _dcFoundation, _dcSoil, ok, cancel
            });
            AcceptButton = ok;
            CancelButton = cancel;
            FormClosed += (s, e) =>
            {
                // Cancelling or closing the window keeps the previously stored DC choices.
                if (DialogResult != DialogResult.OK)
                    return;
                Functions.SetZenneliaCuSettings(Constants.RegInstallDcFoundation, InstallDcFoundation ? 1 : 0);
                Functions.SetZenneliaCuSettings(Constants.RegInstallDcSoil, InstallDcSoil ? 1 : 0);
            };
        }

        public string NextReleaseName { get; }

        public bool DownloadHelpFiles => _help.Checked;

        public bool InstallZennelia => _zennelia.Checked;

        public bool InstallDcFoundation => _dcFoundation.Checked;

        public bool InstallDcSoil => _dcSoil.Checked;

        /// <summary>
        /// false nur bei einer reinen DC-Installation: keine Release aktiv und ein DC-Programm gewählt.
        /// </summary>
        public static bool ZenneliaInstallationSelected()
        {
            // Any installed release folder means Zennelia is in use regardless of the DC flags.
            if (!string.IsNullOrEmpty(Directories.GetInstalledReleaseFolder()))
                return true;
            // Example: no release folder, foundation flag 0 and soil flag 1 gives false; neither
            // flag equal to 1 gives true.
            return Functions.GetZenneliaCuSettingsInt(Constants.RegInstallDcFoundation) != 1
                   && Functions.GetZenneliaCuSettingsInt(Constants.RegInstallDcSoil) != 1;
        }
    }
}
