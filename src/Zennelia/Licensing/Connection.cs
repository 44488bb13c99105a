/*
 * Finds and caches a WCF client for the licence backend service. It also builds net.tcp clients
 * for a local network licence server and checks the system proxy against the configured one. The
 * static constructor loads the server host list from a file and falls back to a built-in default.
 * GetClient tries servers in random order and, for each server, the HTTPS ports in order, keeping
 * the first endpoint whose CheckConnectivity call returns true. The working client stays in the
 * static _client and is returned by later calls without reconnecting. The static proxy and
 * endpoint fields are written by GetProxy and GetClientByPort, and GetClientByPort reads the proxy
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Zennelia.Common;
using Zennelia.Licensing.Common;
using Zennelia.Licensing.Properties;
using Zennelia.Licensing.ServiceReference;

namespace Zennelia.Licensing
{
    internal static class Connection
    {
        /// <summary>
        /// Runs once before any member is used, so Servers is filled before GetClient or
        /// CheckSystemProxy indexes into it.
        /// </summary>
        static Connection()
        {
            ReadServerList();
        }

        /// <summary>
        /// Cached backend client shared by all callers. CreateClient and GetClientByPort overwrite
        /// it on every probe, so it is null after a port fails and non-null once a port answers.
        /// </summary>
        private static LicenceBackendServiceClient _client;

        private static readonly List<string> ServersDefault = new List<string>
        {
            "lic1.licence-server.example"
        };

        /// <summary>
        /// ReadServerList replaces this wholesale. When defaults apply, it points at the same list
        /// instance as ServersDefault.
        /// </summary>
        internal static List<string> Servers = ServersDefault;

        private const string AddressWebserviceTemplate = "https://{0}:{1}/LicenceBackendService.svc";
        internal const string AddressTemplateWebsite = "https://{0}";

        /// <summary>
        /// Tried in this order for each server: 443 first, then 8443.
        /// </summary>
        private static readonly int[] AvailablePortsSecure =
        {
            443,
            8443
        };

        private static string _endpointAddress;

        private static string _proxyUser, _proxyPw;
        private static bool _usingProxy;
        private static bool _usingProxyCreds;
        private static int _proxyPort;
        private static string _proxyAddress;

        /// <summary>
        /// Each access builds a fresh binding and rereads the registry proxy through GetProxy.
        /// Send, receive and close timeouts are one minute, and the size quotas are raised to
        /// int.MaxValue.
        /// </summary>
        private static BasicHttpBinding BindingInsecure
        {
            get
            {
                var basicHttpBinding = new BasicHttpBinding
                {
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,
                    SendTimeout = new TimeSpan(0, 1, 0),
                    ReceiveTimeout = new TimeSpan(0,1,0),
                    UseDefaultWebProxy = false,
                    MaxBufferPoolSize = int.MaxValue,
                    CloseTimeout = new TimeSpan(0, 1, 0),
                    ReaderQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxArrayLength = int.MaxValue,
                        MaxBytesPerRead = int.MaxValue

                    }
                };

                // With a valid registry proxy, the binding goes through WebRequest.DefaultWebProxy
                // instead of connecting directly. _usingProxy stays set afterwards and gates the
                // credential branch in GetClientByPort.
                if (GetProxy())
                {
                    basicHttpBinding.BypassProxyOnLocal = true;
                    basicHttpBinding.UseDefaultWebProxy = true;
                    _usingProxy = true;
                    basicHttpBinding.TransferMode = TransferMode.Buffered;
                }

                return basicHttpBinding;
            }
        }

        /// <summary>
        /// Same settings as BindingInsecure, plus transport security, so traffic runs over TLS.
        /// </summary>
        private static BasicHttpBinding BindingSecure
        {
            get
            {
                var basicHttpBinding = new BasicHttpBinding
                {
                    MaxBufferSize = int.MaxValue,
                    MaxReceivedMessageSize = int.MaxValue,
                    SendTimeout = new TimeSpan(0, 1, 0),
                    ReceiveTimeout = new TimeSpan(0, 1, 0),
                    UseDefaultWebProxy = false,
                    MaxBufferPoolSize = int.MaxValue,
                    CloseTimeout = new TimeSpan(0, 1, 0),
                    ReaderQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxArrayLength = int.MaxValue,
                        MaxBytesPerRead = int.MaxValue
                    },
                    Security =
                    {
                        Mode = BasicHttpSecurityMode.Transport,
                    }
                };

                if (GetProxy())
                {
                    basicHttpBinding.BypassProxyOnLocal = true;
                    basicHttpBinding.UseDefaultWebProxy = true;
                    _usingProxy = true;
                    basicHttpBinding.TransferMode = TransferMode.Buffered;
                }

                return basicHttpBinding;
            }
        }

        /// <summary>
        /// Addresses built from AddressWebserviceTemplate start with "https", so CreateClient
        /// always gets BindingSecure.
        /// </summary>
        private static BasicHttpBinding GetBinding(string endpointAdress)
        {
            return endpointAdress.Contains("https") ? BindingSecure : BindingInsecure;
        }

        /// <summary>
        /// Expects one "host,flag" entry per line. A missing file, no enabled entry or any
        /// exception falls back to ServersDefault.
        /// </summary>
        private static void ReadServerList()
        {
            try
            {
                if(!File.Exists(Environment.GetLicenceServerFile())) { Servers = ServersDefault; return; }
                string[] ips = File.ReadAllLines(Environment.GetLicenceServerFile());
                // A file with only one line is ignored entirely, even when that line is enabled.
                if(ips.Length < 2) { Servers = ServersDefault; return; }

                Servers = new List<string>();
                foreach(var ip in ips)
                {
                    string[] parts = ip.Split(',');

                    // Keeps only lines with exactly two comma parts whose flag parses to 1. For
                    // example, "a.example,1", "b.example,0" and "c.example" yield ["a.example"].
                    if (parts.Length != 2 || !Int32.TryParse(parts[1], out int enabled) || enabled != 1) continue;
                    Servers.Add(parts[0]);
                }

                if(Servers.Any())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Logging.Log(LogType.Warn, e.ToString());
            }

            Servers = ServersDefault;
        }


        private static bool GetProxy()
        {
            try
            {
                string proxyData = ReadProxy();
                if (!String.IsNullOrEmpty(proxyData))
                {
                    string username = Registry.GetProxyData(Microsoft.Win32.Registry.LocalMachine, "DownloadProxyUsername"),
                           password = Registry.GetProxyData(Microsoft.Win32.Registry.LocalMachine, "DownloadProxyPassword");
                    if (!String.IsNullOrEmpty(username))
                    {
                        _usingProxyCreds = true;
                        _proxyUser = username;
                        _proxyPw = password;
                    }

                    string[] proxyParts = proxyData.Split(':');
                    if (proxyParts.Length == 2)
                    {
                        _proxyAddress = proxyParts[0];
                        _proxyPort = int.Parse(proxyParts[1]);
                        Logging.Log(LogType.Info, "Using proxy:: " + _proxyAddress + ":" + _proxyPort);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log(LogType.Warn, ex.ToString());
            }

            return false;
        }
        
        private static string ReadProxy()
        {
            return Registry.GetProxyData(Microsoft.Win32.Registry.LocalMachine, "DownloadProxy");
        }

        
        /// <summary>
        /// Returns the cached client if there is one. Otherwise it draws random indices and skips
        /// repeats until a server answers or every index has been tried. With three servers, draws
        /// 2, 2, 0, 1 try servers 2, 0 and 1 once each, stopping at the first success.
        /// </summary>
        internal static LicenceBackendServiceClient GetClient()
        {
            try
            {

                if (_client == null)
                {
                    List<int> checkedServers = new List<int>();
                    do
                    {
                        int serverIndex = new Random().Next(0, Servers.Count);
                        if (!checkedServers.Contains(serverIndex))
                        {
                            checkedServers.Add(serverIndex);
                            _client = CreateClient(serverIndex);
                        }

                    } while (_client == null && checkedServers.Count < Servers.Count);
                }

                if (_client != null) { return _client; }
            }
            catch (FaultException ex)
            {
                Logging.Log(LogType.Error, "GetClient(): " + ex);
            }
            catch (Exception ex)
            {
                Logging.Log(LogType.Error, "GetClient(): " + ex);
            }

            Logging.Log(LogType.Info, "Connection failed to every available port: " + System.Environment.NewLine + string.Join(System.Environment.NewLine, AvailablePortsSecure));
            return null;
        }

        /// <summary>
        /// Returns the first port's client whose connectivity check passes for this server, or null
        /// when neither port answers.
        /// </summary>
        private static LicenceBackendServiceClient CreateClient(int serverIndex)
        {
            foreach (int port in AvailablePortsSecure)
            {
                _client = GetClientByPort(string.Format(AddressWebserviceTemplate, Servers[serverIndex], port), out bool available);
                if (available) 
                { 
                    return _client; 
                }
            }
            
            return null;
        }

        /// <summary>
        /// Lets the AccessViolationException catch below run on .NET Framework, where
        /// corrupted-state exceptions otherwise skip catch blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static LicenceBackendServiceClient GetClientByPort(string endpointAddress, out bool available)
        {
            available = false;
            try
            {
                _endpointAddress = endpointAddress;

                // Turns off the "Expect: 100-continue" handshake, so request bodies are sent
                // without waiting for an interim response.
                ServicePointManager.Expect100Continue = false;
                var address = new EndpointAddress(_endpointAddress);
                _client = new LicenceBackendServiceClient(GetBinding(_endpointAddress), address);

                Logging.Log(LogType.Info, "Using proxy: " + _usingProxy);
                Logging.Log(LogType.Info, "EndpointAddress: " + _endpointAddress);

                // Installs a credentialed WebProxy as the process-wide default only when both a
                // proxy and a username are configured. The proxied binding then picks up that
                // default.
                if (_usingProxy && _usingProxyCreds)
                {
                    var proxy = new WebProxy(_proxyAddress, _proxyPort);
                    if (_usingProxyCreds)
                    {
                        proxy.Credentials = new NetworkCredential(_proxyUser, _proxyPw);
                    }
                    WebRequest.DefaultWebProxy = proxy;
                }

                // The endpoint counts as usable only when the service returns true. Any exception
                // leaves available false, and null is returned.
                available = _client.CheckConnectivity(Tools.GetCustomerNumber());

                Logging.Log(LogType.Info, "Connection established");
            }
            catch (AccessViolationException access)
            {
                Logging.Log(LogType.Error, "GetClientByPort(): " + access);
            }
            catch (FaultException ex)
            {
                Logging.Log(LogType.Error, "GetClientByPort(): " + ex);
            }
            catch (Exception ex)
            {
                Logging.Log(LogType.Error, "GetClientByPort(): " + ex);
            }
            if (available) { return _client; }

            return null;
        }
        
        /// <summary>
        /// Duplex-Client des lokalen Netzwerk-Lizenzservers; eine leere Adresse heißt: die eingestellte
        /// (Servereinstellung LocalNetworkIp/LocalNetworkPort). Null, wenn der Server nicht antwortet.
        /// </summary>
        internal static Common.LocalNetworkServiceReference.LocalLicenceBackendServiceClient GetLocalNetworkClient(string address, Common.LocalNetworkServiceReference.ILocalLicenceBackendServiceCallback callback = null)
        {
            if (String.IsNullOrEmpty(address))
            {
                address = Helper.Common.GetLocalNetworkIp() + ":" + Helper.Common.GetLocalNetworkPort();
            }

            // The callback instance carries the duplex callback side, with a default object when
            // none is given. SecurityMode.None applies no transport or message security to the TCP
            // channel.
            var client = new Common.LocalNetworkServiceReference.LocalLicenceBackendServiceClient(
                new InstanceContext(callback ?? new Common.LocalNetworkServiceReference.LocalLicenceBackendServiceCallback()),
                new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + address + "/LocalLicenceBackendService"));
            try
            {
                if (client.CheckConnectivity())
                {
                    return client;
                }

                // A false answer aborts the channel before null is returned.
                client.Abort();
            }
            catch (Exception ex)
            {
                Logging.Log(LogType.Error, "GetLocalNetworkClient(): " + ex);
            }

            return null;
        }

        /// <summary>
        /// Returns a user message comparing the system proxy with the registry proxy. It returns an
        /// empty string when there is nothing to report or on any error.
        /// </summary>
        public static string CheckSystemProxy()
        {
            try
            {
                // Reads the default proxy's non-public instance property named WebProxy through
                // reflection. If the runtime type has no such property, nothing can be compared.
                var backingFieldProperty = WebRequest.DefaultWebProxy.GetType().GetProperty("WebProxy",
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.NonPublic);
                if (backingFieldProperty == null) { return ""; }

                var proxy = (WebProxy)backingFieldProperty.GetValue(WebRequest.DefaultWebProxy, null);

                string customProxy = ReadProxy();
                customProxy = customProxy.ToLower();
                if (proxy != null && proxy.Address != null && !String.IsNullOrEmpty(proxy.Address.ToString()))
                {
                    var sysProxy = proxy.Address.ToString().ToLower();
                    bool found = sysProxy.Contains(customProxy);
                    bool isAuthRequired = false;

                    try
                    {
                        // Probes the first server's website through the default proxy. A 407
                        // response marks authentication as required, and other failures are
                        // ignored.
                        var httpWebResponse = (HttpWebResponse)WebRequest.Create(new Uri(string.Format(AddressTemplateWebsite, Servers[0]))).GetResponse();
                        httpWebResponse.Close();
                    }
                    catch (WebException ex)
                    {
                        if (ex.Response is HttpWebResponse errorResponse && errorResponse.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                        {
                            isAuthRequired = true;
                        }
                    }


                    if (!found)
                    {

                        string message = string.Format(Resources.ProxyNotSet, sysProxy);
                        if (isAuthRequired) { message += System.Environment.NewLine + Resources.AuthenticationRequired; }
                        return message;
                    }

                    else
                    {
                        string message = string.Format(Resources.CheckProxy, sysProxy);
                        if (isAuthRequired) { message += System.Environment.NewLine + Resources.AuthenticationRequired; }
                        return message;
                    }
                }

                // Reached when the system proxy has no address but a registry proxy is configured.
                if (!String.IsNullOrEmpty(customProxy)) { return Resources.ProxyNotSetNoSystem; }
            }
            catch (Exception e)
            {
                Logging.Log(LogType.Error, e.ToString());
            }

            return "";
        }
    }
}
