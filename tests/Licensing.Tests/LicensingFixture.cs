/*
 * Builds the environment shared by all tests of the Licensing collection: xUnit creates one
 * instance before the first of them and disposes it after the last. The constructor clears files
 * of an earlier run under HOME and writes a key list with one program and one feature into a
 * release folder. It then records that folder, the server list and the local-network settings, and
 * starts the two licence services in this process. The services use a data folder whose
 * licence.log the tests read through ServiceLog. FreePort hands out an unused loopback port, and
 * ShowAndClose lets a test inspect a modal form and close it so the showing call can return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Windows.Forms;
using Xunit;

namespace Licensing.Tests
{
    /// <summary>
    /// A release folder with FLKeys.xml (one program, one feature), the licence server list file and the local-network
    /// server setting pointing at this machine, and the two licence stand-ins hosted in this process.
    /// </summary>
    public sealed class LicensingFixture : IDisposable
    {
        /// <summary>
        /// These keys match the ones written into FLKeys.xml below; tests pass them to the verifier
        /// and look for them in the service log.
        /// </summary>
        public const int ProgramKey = 10100;
        public const int FeatureKey = 10500;

        private readonly List<ServiceHost> _hosts;

        public LicensingFixture()
        {
            var home = System.Environment.GetEnvironmentVariable("HOME");
            // The fixture deletes and writes below HOME, so it first insists on the test's own
            // home ending in obj/home.
            Assert.EndsWith("obj/home", home);
            // Dateien eines früheren Laufs (Demozeiten, Serverliste, Protokolle); die Registry-Werte setzen die Tests selbst
            if (Directory.Exists(Path.Combine(home, ".local")))
            {
                Directory.Delete(Path.Combine(home, ".local"), true);
            }

            // Root holds the release and data folders and is deleted by Dispose.
            Root = Path.Combine(Path.GetTempPath(), "Licensing.Tests." + Guid.NewGuid().ToString("N"));
            var release = Directory.CreateDirectory(Path.Combine(Root, "release")).FullName;
            File.WriteAllText(Path.Combine(release, "FLKeys.xml"),
                "<Zennelia><LicenseList><License><Key>" + FeatureKey + "</Key><ShortName>Report</ShortName><Version>01/24</Version><Name><Default>Finanzreport</Default></Name></License></LicenseList>" +
                "<ProgramList><Program><Key>" + ProgramKey + "</Key><ShortName>Statik</ShortName><Version>01/24</Version><Name><Default>Statik</Default></Name><FileName>Statik.exe</FileName></Program></ProgramList></Zennelia>");
            // ExePath points at the release folder, so the key list is read from there.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Zennelia.Common.Registry.ZenneliaKey + @"\Globals\Directories"))
            {
                key.SetValue("ExePath", release);
            }

            var serverFile = Zennelia.Environment.GetLicenceServerFile();
            // The server list file goes where the environment class looks for it, and its folder
            // is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(serverFile));
            File.WriteAllLines(serverFile, new[] { "localhost,1", "none,0" });
            Zennelia.Common.Registry.SetServerValue("LocalNetworkIp", "localhost");
            // The port is only known to be free at this moment; tests that change it restore this
            // value.
            Zennelia.Common.Registry.SetServerValue("LocalNetworkPort", FreePort());

            // Dieser Testprozess vertraut dem selbst signierten Zertifikat des Stand-ins.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            DataFolder = Path.Combine(Root, "data");
            // Start returns the hosts it opened; both are expected, and Dispose aborts them.
            _hosts = Services.LicenceServices.Start(DataFolder);
            Assert.Equal(2, _hosts.Count);
        }

        public string Root { get; }

        public string DataFolder { get; }

        /// <summary>
        /// Reads the log afresh on every access and gives an empty string until the service has
        /// written one.
        /// </summary>
        public string ServiceLog => File.Exists(Path.Combine(DataFolder, "licence.log")) ? File.ReadAllText(Path.Combine(DataFolder, "licence.log")) : "";

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port; the listener is stopped at once, so the
            // port is free again but not reserved.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs show (a modal dialog) and, once a form of type T is shown, hands it to inspect and closes it.
        /// </summary>
        public static void ShowAndClose<T>(Action show, Action<T> inspect) where T : Form
        {
            T seen = null;
            Exception failure = null;
            EventHandler idle = null;
            idle = (sender, e) =>
            {
                // Only a visible form counts, so a form still being built or already closed is not
                // taken.
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(c => c.Visible);
                if (form != null)
                {
                    // Detaching first keeps the handler from running again while inspect or Close
                    // raise further idle events.
                    Application.Idle -= idle;
                    seen = form;
                    try
                    {
                        inspect(form);
                    }
                    catch (Exception ex)
                    {
                        // A failing assertion inside the modal loop is kept and rethrown after
                        // show returns, so Close still runs and the loop can end.
                        failure = ex;
                    }

                    form.Close();
                }
            };
            Application.Idle += idle;
            // show blocks in the modal loop, and Idle fires from within it.
            show();
            Application.Idle -= idle;
            // If no visible form of type T ever appeared, show returned by itself and the test
            // fails here.
            Assert.NotNull(seen);
            if (failure != null)
            {
                throw failure;
            }
        }

        public void Dispose()
        {
            // Abort ends each host at once without waiting on open calls.
            _hosts.ForEach(c => c.Abort());
            try
            {
                // An IOException while deleting Root, such as a file still in use, is ignored so
                // disposal does not fail.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Binds the fixture to the collection name the test classes carry; classes in one collection
    /// also do not run in parallel.
    /// </summary>
    [CollectionDefinition("Licensing")]
    public class LicensingCollection : ICollectionFixture<LicensingFixture>
    {
    }
}
