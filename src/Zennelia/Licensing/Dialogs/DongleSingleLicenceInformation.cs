using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zennelia.Licensing.Dialogs.Properties;

namespace Zennelia.Licensing.Dialogs
{
    /// <summary>
    /// Dongle- und Einzelplatzlizenzen der Systemlizenz.
    /// </summary>
    internal class DongleSingleLicenceInformation : Form
    {
        internal DongleSingleLicenceInformation(List<KeyValuePair<string, List<string>>> dongles, List<KeyValuePair<string, List<string>>> singleLicences)
        {
            Text = Resources.LicenceInfoDetails;
            ClientSize = new Size(420, 400);
            ShowInTaskbar = false;
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            var dongleTree = DongleInformation.CreateTree(dongles, Resources.DongleLicenceCheck);
            var singleTree = DongleInformation.CreateTree(singleLicences, Resources.SingleLicenceCheck);
            dongleTree.Dock = DockStyle.Fill;
            singleTree.Dock = DockStyle.Fill;
            split.Panel1.Controls.Add(dongleTree);
            split.Panel2.Controls.Add(singleTree);
            Controls.Add(split);
        }
    }
}
