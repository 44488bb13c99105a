// Stand-in for the two licence servers the licensing code calls: the licence backend (BasicHttpBinding over https)
// and the local-network licence service (NetTcp duplex). Both are reachable and refuse every licence. They open on
// the addresses the client reads from its settings: the hosts of the licence server list file
// (Zennelia.Environment.GetLicenceServerFile, lines "host,1"; port 8443 of the client's port list) and the server
// values LocalNetworkIp/LocalNetworkPort. A service whose setting is missing is not opened.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;

namespace Services
{
    public static class LicenceServices
    {
        /// <summary>
        /// Port of the client's list (443, 8443) that needs no root rights.
        /// </summary>
        private const int BackendPort = 8443;

        public static List<ServiceHost> Start(string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            var log = Path.Combine(dataFolder, "licence.log");
            var hosts = new List<ServiceHost>();

            var serverFile = Zennelia.Environment.GetLicenceServerFile();
            var server = File.Exists(serverFile)
                ? File.ReadAllLines(serverFile).Select(c => c.Split(',')).Where(c => c.Length == 2 && c[1].Trim() == "1").Select(c => c[0].Trim()).FirstOrDefault()
                : null;
            if (!string.IsNullOrEmpty(server))
            {
                EnsureCertificate(BackendPort, server);
                var backend = new ServiceHost(new LicenceBackendService(log));
                var binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                backend.AddServiceEndpoint(typeof(ILicenceBackendService), binding, $"https://{server}:{BackendPort}/LicenceBackendService.svc");
                backend.Open();
                hosts.Add(backend);
            }

            var localIp = Zennelia.Common.Registry.GetServerValue("LocalNetworkIp", "") as string;
            if (!string.IsNullOrEmpty(localIp))
            {
                var port = Convert.ToInt32(Zennelia.Common.Registry.GetServerValue("LocalNetworkPort", 8734));
                var local = new ServiceHost(new LocalLicenceBackendService(log));
                local.AddServiceEndpoint(typeof(Zennelia.Licensing.Common.LocalNetworkServiceReference.ILocalLicenceBackendService),
                    new NetTcpBinding(SecurityMode.None), $"net.tcp://{localIp}:{port}/LocalLicenceBackendService");
                local.Open();
                hosts.Add(local);
            }

            return hosts;
        }

        private static readonly object LogLock = new object();

        /// <summary>
        /// Each refused check is appended to DATA/licence.log.
        /// </summary>
        internal static void Log(string file, string text)
        {
            lock (LogLock)
            {
                File.AppendAllText(file, $"{DateTime.Now:s} {text}{System.Environment.NewLine}");
            }
        }

        /// <summary>
        /// Mono's https listener takes the server certificate from ~/.config/.mono/httplistener/PORT.cer and .pvk; a
        /// missing one is made self-signed with openssl (PORT.pem beside it, for cert-sync --user on the client).
        /// The listener resets every handshake if one of the key's values is nine or more bits shorter than its field
        /// (in the PVK, little-endian with fixed lengths: top byte 0 and the next one below 0x80); such a key, also one
        /// already on disk, is made anew.
        /// </summary>
        private static void EnsureCertificate(int port, string host)
        {
            var folder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            var cer = Path.Combine(folder, port + ".cer");
            var pvk = Path.ChangeExtension(cer, ".pvk");
            if (File.Exists(cer) && File.Exists(pvk) && Usable(pvk))
            {
                return;
            }

            Directory.CreateDirectory(folder);
            var pem = Path.ChangeExtension(cer, ".pem");
            var key = Path.ChangeExtension(cer, ".key");
            do
            {
                OpenSsl($"req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN={host} -keyout \"{key}\" -out \"{pem}\"");
                OpenSsl($"x509 -in \"{pem}\" -outform DER -out \"{cer}\"");
                OpenSsl($"rsa -in \"{key}\" -outform PVK -pvk-none -out \"{pvk}\"");
            }
            while (!Usable(pvk));
        }

        private static bool Usable(string pvk)
        {
            var blob = File.ReadAllBytes(pvk);
            var half = BitConverter.ToInt32(blob, 36) / 16;
            var end = 44; // header with the bit length at 36, then modulus, p, q, dp, dq, qinv, d
            foreach (var length in new[] { 2, 1, 1, 1, 1, 1, 2 })
            {
                end += length * half;
                if (blob[end - 1] == 0 && blob[end - 2] < 0x80)
                {
                    return false;
                }
            }

            return true;
        }

        private static void OpenSsl(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("openssl", arguments) { UseShellExecute = false, RedirectStandardError = true }))
            {
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("openssl " + arguments + " failed");
                }
            }
        }
    }
}
