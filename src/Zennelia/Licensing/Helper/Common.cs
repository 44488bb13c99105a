using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Zennelia.Licensing.Common;

namespace Zennelia.Licensing.Helper
{
    /// <summary>
    /// Lokaler Netzwerk-Lizenzserver, Fensterposition und Laufwerksnamen.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Adresse (Rechnername oder IP) des lokalen Netzwerk-Lizenzservers, Servereinstellung "LocalNetworkIp".
        /// </summary>
        internal const string ValueLocalNetworkIp = "LocalNetworkIp";

        /// <summary>
        /// Port des lokalen Netzwerk-Lizenzservers, Servereinstellung "LocalNetworkPort".
        /// </summary>
        internal const string ValueLocalNetworkPort = "LocalNetworkPort";

        internal const int DefaultLocalNetworkPort = 8734;

        internal static string GetLocalNetworkIp()
        {
            return Zennelia.Common.Registry.GetServerValue(ValueLocalNetworkIp, "") as string ?? "";
        }

        internal static int GetLocalNetworkPort()
        {
            return int.TryParse(Convert.ToString(Zennelia.Common.Registry.GetServerValue(ValueLocalNetworkPort, DefaultLocalNetworkPort)), out var port) ? port : DefaultLocalNetworkPort;
        }

        internal static bool LocalNetworkIpSet()
        {
            return !string.IsNullOrWhiteSpace(GetLocalNetworkIp());
        }

        /// <summary>
        /// Zentriert das Fenster über dem Fenster mit dem Handle; ohne Fenster (Handle 0) auf dem Bildschirm.
        /// </summary>
        internal static void CenterWindowToHandle(IntPtr handle, Window window)
        {
            var bounds = Control.FromHandle(handle)?.Bounds ?? Screen.PrimaryScreen.WorkingArea;
            window.Left = bounds.Left + (bounds.Width - window.Width) / 2;
            window.Top = bounds.Top + (bounds.Height - window.Height) / 2;
        }

        /// <summary>
        /// Volumenbezeichnung des Laufwerks "E" bzw. "E:"; leer, wenn sie nicht gelesen werden kann.
        /// </summary>
        internal static string GetVolumeInfoByDrive(string letter)
        {
            try
            {
                return new DriveInfo(letter.TrimEnd(':', '\\') + ":\\").VolumeLabel;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Holt die Lizenzdatei vom lokalen Netzwerk-Lizenzserver und schreibt sie in die Datei.
        /// </summary>
        public static bool WriteLicenceFromLocalServer(string fileName)
        {
            try
            {
                var client = Connection.GetLocalNetworkClient("");
                if (client == null)
                {
                    return false;
                }

                string licence = client.GetLicenceFile();
                client.Close();
                if (string.IsNullOrEmpty(licence))
                {
                    return false;
                }

                File.WriteAllText(fileName, licence);
                return true;
            }
            catch (Exception e)
            {
                Logging.Log(LogType.Error, e.ToString());
                return false;
            }
        }
    }
}
