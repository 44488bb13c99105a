/*
 * Chooses the web proxy for a download. A manually configured proxy read from the local-machine
 * registry takes priority; otherwise the system proxy is used unless a per-user flag turns that
 * lookup off. A null result means no proxy, and the manual password may be stored encrypted, as
 * marked by a separate registry value.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using SelroVo.Registry;
using Microsoft.Win32;

namespace SelroVo.Helper
{
    public static class Proxy
    {
        private const string SubkeyGlobalSettings = @"Software\Valsatec + Beldevan GmbH\Globals\Settings";
        private const string NameDownloadProxy = "DownloadProxy";
        private const string NameProxyUserName = "DownloadProxyUsername";
        private const string NameDownloadProxyPassword = "DownloadProxyPassword";
        private const string NoSystemProxyCheck = "NoSystemProxyCheck";
        private const string DownloadProxyPWCoded = "DownloadProxyPWCoded";

        [DllImport("Shlwapi.dll", EntryPoint = "PathIsNetworkPath")]
        // ReSharper disable once InconsistentNaming
        public static extern bool PathIsNetworkPath([In] String pszPath);

        public static WebProxy GetProxy(Uri webDestination)
        {
            WebProxy retval = null;
            var manualProxy = Functions.GetRegValueLM(SubkeyGlobalSettings, NameDownloadProxy);
            if (!string.IsNullOrEmpty(manualProxy))
            {
                // Credentials are attached only when a username is configured, and the password
                // may be null or empty.
                retval = new WebProxy(manualProxy);
                var manualUserName = Functions.GetRegValueLM(SubkeyGlobalSettings, NameProxyUserName);
                var manualPassword = GetPassword();
                if (!string.IsNullOrEmpty(manualUserName))
                {
                    var credential = new NetworkCredential(manualUserName, manualPassword);
                    retval.Credentials = credential;
                }

                return retval;
            }

            var proxySettings = WebRequest.GetSystemWebProxy();

            // The manual proxy values come from the local machine, but this flag comes from the
            // current user.
            int noSystemProxy = Convert.ToInt32(Functions.GetRegValueCU(SubkeyGlobalSettings, NoSystemProxyCheck));
            //no value 0, standard value 1, optional value 2
            if (noSystemProxy != 1)
            {
                var systemProxy = proxySettings.GetProxy(webDestination);
                //ignore the system proxy when it returns the destination itself, e.g. in the LAN
                if (!systemProxy.Equals(webDestination))
                {
                    retval = new WebProxy(systemProxy);
                    retval.Credentials = proxySettings.Credentials;
                }
                else if (noSystemProxy != 2)
                {
                    // When the system proxy resolves to the destination itself and the flag is 0,
                    // the flag is set to 1, so later calls skip the system lookup. A value of 2
                    // keeps the lookup running on every call.
                    Functions.SetRegValue(SubkeyGlobalSettings, NoSystemProxyCheck, RegistryHive.CurrentUser, 1, true);
                }
            }

            return retval;
        }

        public static string GetPassword()
        {
            var pass = Functions.GetRegValueLM(SubkeyGlobalSettings, NameDownloadProxyPassword);
            // A null or empty stored password is returned unchanged.
            if (string.IsNullOrEmpty(pass))
            {
                return pass;
            }

            string retPass = pass;
            // A DownloadProxyPWCoded value of 1 marks the stored password as encrypted, so it is
            // decrypted before use. Any other value returns the stored text as it is.
            if (Convert.ToInt32(Functions.GetRegValueLM(SubkeyGlobalSettings, DownloadProxyPWCoded)) == 1)
            {
                var dec = new Zennelia.Security.Encrypter();
                retPass = dec.Decrypt(pass);
            }
            return retPass;
        }
    }
}
