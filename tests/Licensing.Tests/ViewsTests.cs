/*
 * Checks the dongle and licence information views on a machine with no dongles and nothing
 * licensed. Entries finds a tree view by control name anywhere in a form and returns the texts
 * under its first root node. ShowAndClose from the fixture shows each dialog and closes it after
 * the check.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zennelia.Common;
using Zennelia.Licensing;
using Zennelia.Licensing.Dialogs;
using static Licensing.Tests.LicensingFixture;

namespace Licensing.Tests
{
    /// <summary>
    /// Dongle and licence information on this machine: no dongles, nothing licensed.
    /// </summary>
    [Collection("Licensing")]
    public class ViewsTests
    {
        /// <summary>
        /// Taking the fixture ensures the key list and settings exist before these tests run.
        /// </summary>
        public ViewsTests(LicensingFixture fixture)
        {
        }

        private static string[] Entries(Form form, string tree)
        {
            // Find searches child controls recursively; Single fails unless exactly one match is a
            // TreeView, and Nodes[0] requires a root node.
            return form.Controls.Find(tree, true).OfType<TreeView>().Single().Nodes[0].Nodes.Cast<TreeNode>().Select(c => c.Text).ToArray();
        }

        [Fact]
        public void DongleAndLicenceInformation_ShowNoLicence()
        {
            Assert.False(Views.HasDonglesOrSingleLicences());

            ShowAndClose<DongleInformation>(() => Views.ShowDongleInformation(null),
                form => Assert.Equal(new[] { "Eine verfügbare Lizenz wurde nicht gefunden" }, Entries(form, "Dongle-Lizenzprüfung")));
            ShowAndClose<DongleSingleLicenceInformation>(Views.ShowLicenceInformation, form =>
            {
                Assert.Equal(new[] { "Eine verfügbare Lizenz wurde nicht gefunden" }, Entries(form, "Dongle-Lizenzprüfung"));
                // The single-licence tree has its own section for locally installed licences,
                // which reports the same text.
                Assert.Equal(new[] { "Eine verfügbare Lizenz wurde nicht gefunden" }, Entries(form, "Lizenzprüfung  (Einzelplatz lokal installierte Lizenz)"));
            });
        }

        [Fact]
        public void LicenseVersion_OfAnUnlicensedProgram_IsTheDefault()
        {
            // Looks up the program that the fixture wrote into FLKeys.xml.
            var program = ProgramList.Instance[ProgramKey];

            // With no licence the version falls back to XX/YY instead of the 01/24 listed in the
            // key file.
            Assert.Equal("XX/YY", new LicenseVersionProvider().GetVersion(program));
        }
    }
}
