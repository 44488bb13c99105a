/*
 * Checks the local-network licence method and the overview dialog against the local service the
 * fixture hosts. The first test asks the method directly and then reads the dialog's grid. The
 * second stores another free port so nothing answers, and restores the original port afterwards so
 * later tests still reach the service.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zennelia.Licensing;

using Zennelia.Licensing.Licence;
using static Licensing.Tests.LicensingFixture;

namespace Licensing.Tests
{
    /// <summary>
    /// The local-network licence method and the licence manager against the local licence service stand-in.
    /// </summary>
    [Collection("Licensing")]
    public class LocalNetworkTests
    {
        [Fact]
        public void LocalNetworkMethod_IsRefused_AndTheOverviewListsTheRefusedCheck()
        {
            var method = new LocalNetwork(new LicenceReaderWriter());

            var result = method.IsValid(ProgramKey);
            var details = method.GetResultDetails(ProgramKey, result);

            Assert.Equal(LicenceVerifierResult.NotAvailable, result.Result);
            Assert.Equal(LicenceVerifierResult.NotAvailable, details.Result);
            // The refused result comes with a message saying the web licence is not available.
            Assert.Contains("Web-Lizenz nicht verfügbar", details.Message);

            ShowAndClose<Zennelia.Licensing.Dialogs.LocalLicencesOverview>(() => Views.ShowLocalLicencesOverview(null), overview =>
            {
                // Single fails unless exactly one row belongs to the fixture's program, and that
                // row's State cell must read Failed.
                var row = overview.Grid.Rows.Cast<DataGridViewRow>().Single(c => (string)c.Cells["Program"].Value == "Statik");
                Assert.Equal("Failed", row.Cells["State"].Value.ToString());
            });
        }

        [Fact]
        public void UnreachableLocalServer_TheOverviewSaysSo()
        {
            // The current port is read first so the finally block can restore it.
            var port = Zennelia.Common.Registry.GetServerValue("LocalNetworkPort", 0);
            // A freshly chosen free port has no listener, so the dialog cannot reach the server.
            Zennelia.Common.Registry.SetServerValue("LocalNetworkPort", FreePort());
            try
            {
                ShowAndClose<Zennelia.Licensing.Dialogs.LocalLicencesOverview>(() => Views.ShowLocalLicencesOverview(null), overview =>
                    Assert.Contains(overview.Controls.OfType<Label>(), c => c.Text == "Der lokale Netzwerk-Lizenzserver ist nicht verfügbar."));
            }
            finally
            {
                // The cast stores the value back as an int, the type FreePort produced.
                Zennelia.Common.Registry.SetServerValue("LocalNetworkPort", (int)port);
            }
        }
    }
}
