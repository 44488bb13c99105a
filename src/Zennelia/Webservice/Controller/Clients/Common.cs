/*
 * Finds a reachable webservice endpoint and hands out a client bound to it, then carries the
 * common service calls such as customer data, licence requests, graphics info and the current
 * release. CheckConnectivity tries a stored favorite endpoint, then HTTPS and then HTTP ports, and
 * uses Available to probe each one. Available replaces the shared _client and records the result
 * in the registry. GetClient builds the typed client on the binding for that endpoint. The proxy
 * settings are read from the registry into static fields whenever a binding is built, and all
 * instances share them.
 */
using System;
using System.Management;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Zennelia.Webservice.Controller.Helper;
using Registry = Zennelia.Common.Registry;
using Microsoft.Win32;

namespace Zennelia.Webservice.Controller.Clients
{
    /// <summary>
    /// Commin class bandeling common webservice communication
    /// </summary>
    internal class Common : IClient
    {
        /// <summary>
        /// Connected by the most recent Available call; every service method below goes through it,
        /// so CheckConnectivity must have found an endpoint first, or the call fails and is only
        /// logged.
        /// </summary>
        private ServiceReference.CommonClient _client;
        private const string EndpointSuffix = "/common";
        private const string AddressTemplateHttps = "https://{0}:{1}/ZenneliaWebservice.svc";
        private const string AddressTemplateHttp = "http://{0}:{1}/ZenneliaWebservice.svc";

        private readonly int _customerNumber;
        /// <summary>
        /// Static proxy state filled by GetProxy while a binding is built; GetClient and Available
        /// read it to set WebRequest.DefaultWebProxy, and the code shown here only ever sets the
        /// flags to true.
        /// </summary>
        private static string _proxyUser;
        private static string _proxyPw;
        private static bool _usingProxy;
        private static bool _usingProxyCreds = false;
        private static int _proxyPort;
        private static string _proxyAddress;

        /// <summary>
        /// Plain HTTP binding with streamed transfer, maximum message and quota sizes, and 10
        /// minute timeouts; each get builds a new binding and checks the proxy again.
        /// </summary>
        private static BasicHttpBinding Binding
        {
            get
            {
                var binding = new BasicHttpBinding
                {
                    TransferMode = TransferMode.Streamed,
                    MaxBufferSize = Int32.MaxValue,
                    MaxReceivedMessageSize = Int32.MaxValue,
                    SendTimeout = new TimeSpan(0, 10, 0),
                    ReceiveTimeout = new TimeSpan(0, 10, 0),
                    UseDefaultWebProxy = false,
                    MaxBufferPoolSize = Int32.MaxValue,
                    CloseTimeout = new TimeSpan(0, 10, 0),
                    ReaderQuotas = new XmlDictionaryReaderQuotas()
                    {
                        MaxArrayLength = Int32.MaxValue,
                        MaxBytesPerRead = Int32.MaxValue
                    }
                };

                // With a configured proxy, UseDefaultWebProxy makes WCF use
                // WebRequest.DefaultWebProxy, which GetClient and Available set from the stored
                // address and credentials.
                if (GetProxy())
                {
                    binding.BypassProxyOnLocal = true;
                    binding.UseDefaultWebProxy = true;
                    _usingProxy = true;

                    // A proxy is used with buffered rather than streamed transfer.
                    binding.TransferMode = TransferMode.Buffered;
                }
                return binding;
            }
        }

        /// <summary>
        /// Same settings as Binding plus transport security, chosen by GetBinding for https
        /// addresses.
        /// </summary>
        private static BasicHttpBinding BindingHttps
        {
            get
            {
                var binding = new BasicHttpBinding
                {
                    TransferMode = TransferMode.Streamed,
                    MaxBufferSize = Int32.MaxValue,
                    MaxReceivedMessageSize = Int32.MaxValue,
                    SendTimeout = new TimeSpan(0, 10, 0),
                    ReceiveTimeout = new TimeSpan(0, 10, 0),
                    UseDefaultWebProxy = false,
                    MaxBufferPoolSize = Int32.MaxValue,
                    CloseTimeout = new TimeSpan(0, 10, 0),
                    ReaderQuotas = new XmlDictionaryReaderQuotas()
                    {
                        MaxArrayLength = Int32.MaxValue,
                        MaxBytesPerRead = Int32.MaxValue
                    },
                    Security = new BasicHttpSecurity() { Mode = BasicHttpSecurityMode.Transport }
                };

                if (GetProxy())
                {
                    binding.BypassProxyOnLocal = true;
                    binding.UseDefaultWebProxy = true;
                    _usingProxy = true;

                    binding.TransferMode = TransferMode.Buffered;
                }
                return binding;
            }
        }

        /// <summary>
        /// Returns true only when DownloadProxy holds exactly "host:port", e.g. "proxy:3128" gives
        /// address "proxy" and port 3128; a value with more colons or a non-numeric port (the parse
        /// exception is caught) gives false.
        /// </summary>
        private static bool GetProxy()
        {
            try
            {
                var addressPort = Registry.GetProxyData(Microsoft.Win32.Registry.LocalMachine, "DownloadProxy");
                if (!String.IsNullOrEmpty(addressPort))
                {
                    var proxyUser = Registry.GetProxyData(Microsoft.Win32.Registry.LocalMachine, "DownloadProxyUsername");
                    var proxyPw = Registry.GetProxyData(Microsoft.Win32.Registry.LocalMachine, "DownloadProxyPassword");

                    // Credentials are stored only when a user name is set, and this happens before
                    // the address is checked.
                    if (!String.IsNullOrEmpty(proxyUser))
                    {
                        _usingProxyCreds = true;
                        _proxyUser = proxyUser;
                        _proxyPw = proxyPw;
                    }

                    var addressParts = addressPort.Split(':');
                    if (addressParts.Length == 2)
                    {
                        _proxyAddress = addressParts[0];
                        _proxyPort = Int32.Parse(addressParts[1]);

                        return true;
                    }
                }
            }
            catch (Exception)
            {
                //just continue
            }
            return false;
        }

        /// <summary>
        /// HTTPS ports are tried in array order before the HTTP ports.
        /// </summary>
        private readonly int[] _availablePortsHttp = { 8080, 80 };
        private readonly int[] _availablePortsHttps = { 443, 8443 };
        private readonly string _ip = "service-host.example";

        internal Common(int customerNumber)
        {
            _customerNumber = customerNumber;
        }

        /// <summary>
        /// Unlike the other constructor, this one also probes the endpoints, so _client is
        /// connected before any call.
        /// </summary>
        internal Common() : this(CustomerData.GetCustomerNumber())
        {
            CheckConnectivity(ClientServiceType.Common);
        }

        /// <summary>
        /// Checks the connection to the webservice
        /// </summary>
        /// <param name="type">The service to connect to</param>
        /// <returns></returns>
        public IClient CheckConnectivity(ClientServiceType type)
        {
            var favConnectionResetDate = Registry.GetSettings("FavConnectionResetDate", string.Empty);

            // The reset date is written one month ahead when HTTPS fails; once it has passed, the
            // favorite is dropped so HTTPS is tried again.
            if (!string.IsNullOrEmpty(favConnectionResetDate) && DateTime.TryParse(favConnectionResetDate, out var resetDate) && resetDate < DateTime.Now)
            {
                Registry.SetSettings("FavConnectionWebService", string.Empty);
            }
            
            // Available itself clears the favorite when it does not answer, and the search below
            // then starts over.
            var favoriteConnection = Registry.GetSettings("FavConnectionWebService", string.Empty);
            if (!string.IsNullOrEmpty(favoriteConnection) && Available(favoriteConnection))
            {
                return GetClient(type, favoriteConnection);
            }

            //try https first
            foreach (var port in _availablePortsHttps)
            {
                var endpointAddress = string.Format(AddressTemplateHttps, _ip, port);

                if (Available(endpointAddress))
                {
                    // Available has just stored this endpoint as favorite, and it is cleared here,
                    // so a working HTTPS endpoint is probed again on each call instead of being
                    // remembered.
                    Registry.SetSettings("FavConnectionResetDate", string.Empty);
                    Registry.SetSettings("FavConnectionWebService", string.Empty);
                    return GetClient(type, endpointAddress);
                }
            }

            // Reached only when every HTTPS port failed; the HTTP endpoint found below stays
            // stored as favorite until this date, e.g. a failure now keeps HTTP for one month.
            Registry.SetSettings("FavConnectionResetDate", DateTime.Now.AddMonths(1).ToString());

            foreach (var port in _availablePortsHttp)
            {
                var endpointAddress = string.Format(AddressTemplateHttp, _ip, port);

                if (Available(endpointAddress))
                {
                    return GetClient(type, endpointAddress);
                }
            }
            // No endpoint answered; the favorite is empty because the last Available call wrote an
            // empty value.
            return null;
        }

        /// <summary>
        /// Ticket, bug and message clients get their own instance on the same binding and base
        /// address; any other type returns this object, whose _client Available has just connected.
        /// </summary>
        private IClient GetClient(ClientServiceType type, string endpointAddress)
        {
            var binding = GetBinding(endpointAddress);
            IClient client;
            if (type == ClientServiceType.TicketReport)
            {
                client = new TicketReport(_customerNumber, binding, endpointAddress);
            }
            else if (type == ClientServiceType.BugReport)
            {
                client = new BugReport(_customerNumber, binding, endpointAddress);
            }
            else if (type == ClientServiceType.ClientMessage)
            {
                client = new ClientMessage(_customerNumber, binding, endpointAddress);
            }
            else
            {
                client = this;
            }

            // Sets the process-wide default proxy again, because the typed clients use the
            // binding, and that binding relies on it.
            if (_usingProxy)
            {
                var webProxy = new WebProxy(_proxyAddress, _proxyPort);
                if (_usingProxyCreds)
                {
                    webProxy.Credentials = new NetworkCredential(_proxyUser, _proxyPw);
                }

                WebRequest.DefaultWebProxy = webProxy;
            }

            return client;
        }

        /// <summary>
        /// Any address containing "https" gets the transport-security binding.
        /// </summary>
        private BasicHttpBinding GetBinding(string endpointAddress)
        {
            return endpointAddress.Contains("https") ? BindingHttps : Binding;
        }

        /// <summary>
        /// Probes one endpoint by calling the service's connectivity check under the "/common"
        /// path, and stores the endpoint as the favorite on success or an empty string on failure.
        /// </summary>
        private bool Available(string endpointAddress)
        {
            var available = false;
            
            var endpoint = new EndpointAddress(endpointAddress + EndpointSuffix);
            // Aborts the previous probe client before replacing it, so only one connection is held
            // at a time.
            _client?.Abort();
            _client = new ServiceReference.CommonClient(GetBinding(endpointAddress), endpoint);

            if (_usingProxy)
            {
                var webProxy = new WebProxy(_proxyAddress, _proxyPort);
                if (_usingProxyCreds)
                {
                    webProxy.Credentials = new NetworkCredential(_proxyUser, _proxyPw);
                }

                WebRequest.DefaultWebProxy = webProxy;
            }

            // Sets up the shared webservice log file on the first probe; later calls return early.
            Client2Service.SetNlogConfigPath(ClientServiceType.Common);

            if (_usingProxy)
            {
                // With a proxy, requests go out without waiting for a 100-Continue reply.
                ServicePointManager.Expect100Continue = false;
            }

            try
            {
                // Any exception counts as not available and is logged together with the probed
                // address.
                available = _client.CheckConnectivity(_customerNumber);
            }
            catch (Exception e)
            {
                WebserviceLogger.Log(LogType.Error, e?.ToString() + System.Environment.NewLine + System.Environment.NewLine + "At: " + endpointAddress);
            }

            Registry.SetSettings("FavConnectionWebService", available ? endpointAddress : string.Empty);
            return available;
        }

        /// <summary>
        /// Simple getter for the customerNumber
        /// </summary>
        /// <returns>The current customerNumber</returns>
        public int GetCustomerNumber()
        {
            return _customerNumber;
        }

        /// <summary>
        /// Sends the entered customerdata
        /// </summary>
        /// <param name="customerNumber">ID of the customer</param>
        /// <param name="release">Used ZenneliaSoftware release</param>
        /// <param name="zenneliaId">The ZenneliaId of the client</param>
        /// <param name="provider">Who provided the client with this software</param>
        /// <param name="os">Important client OS information</param>
        /// <param name="antivirus">Used AntiVirus</param>
        public void SendCustomerInformation(int customerNumber, string release, string zenneliaId, string provider, string os, string antivirus)
        {
            try
            {
                // Failures are only logged; the caller gets no error.
                _client.SendCustomerInformation(customerNumber, release, zenneliaId, provider, os, antivirus);
            }
            catch (Exception e)
            {
                WebserviceLogger.Log(LogType.Error, e.ToString());
            }
        }

        /// <summary>
        /// Sends a licence requests with the given information
        /// </summary>
        /// <param name="customerNumber">The given customer</param>
        /// <param name="postalcode">The postalcode of the customer</param>
        /// <returns>Wether the request was successful or not</returns>
        public bool RequestLicence(int customerNumber, int postalcode)
        {
            try
            {
                // A failed call returns false, the same as a refused request.
                return _client.RequestLicence(customerNumber, postalcode);
            }
            catch (Exception e)
            {
                WebserviceLogger.Log(LogType.Error, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Checks if the given info matches to a valid SEMA customer that can request a ZenneliaSoftware licence
        /// </summary>
        /// <param name="semaCustomerNumber">The SEMA OW customernumber</param>
        /// <param name="postalcode">The postalcode</param>
        /// <param name="zenneliaKnr">The customernumber to use for the licence request, if the request was successful</param>
        /// <returns>Wether the request was successful or not</returns>
        public bool MayRequestSEMALicence(string semaCustomerNumber, string postalcode, out int zenneliaKnr)
        {
            // Stays 0 unless the service returns a number.
            zenneliaKnr = 0;
            try
            {
                var result = _client.MayRequestSEMALicence(semaCustomerNumber, postalcode);
                if (result.HasValue)
                {
                    zenneliaKnr = result.Value;
                    return true;
                }
            }
            catch (Exception e)
            {
                WebserviceLogger.Log(LogType.Error, e.ToString());
            }
            return false;
        }

        /// <summary>
        /// Sends the graphics info to the webservice
        /// </summary>
        public void SendGraphicsInfo()
        {
            try
            {
                var envPath = Environment.UserPathCU;
                var path = Path.Combine(envPath, "GraphicsInfo.xml");

                // Nothing is sent while the file does not exist.
                if (!File.Exists(path))
                {
                    return;
                }
                
                var hash = GetMd5OfFile(path);

                var oldHash = Registry.GetSettings("GraphicsInfo.xml", string.Empty);

                // The hash of the last uploaded file is kept in the registry, so an unchanged file
                // is not sent again.
                if (hash.Equals(oldHash))
                {
                    //File has already bin uploaded
                    return;
                }

                // The file text is encoded to UTF-8 and then to Base64.
                var content = Base64Encode(File.ReadAllText(path));

                // SoftwareMode is true only when UseOpenGlHwA is 0; a missing setting defaults to
                // 1 and gives false.
                _client.SendGraphicsInfo(new ServiceReference.GraphicsInfo
                {
                    ZenneliaId = Zennelia.Security.UniqueIdentifier.GetValue(),
                    SoftwareMode = Registry.GetSettings("UseOpenGlHwA", 1) == 0,
                    Base64GraphisInfoString = content,
                    AvailableAdapters = CustomerData.GetVideoCards()
                });

                // Stored only after the send succeeds, so a failed upload is tried again on the
                // next call.
                Registry.SetSettings("GraphicsInfo.xml", hash);
            }
            catch (Exception e)
            {
                WebserviceLogger.Log(LogType.Error, e?.ToString());
            }
        }

        private string GetMd5OfFile(string filename)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filename))
                {
                    // BitConverter gives "AB-CD-..." and the dashes are removed, which leaves 32
                    // uppercase hex characters for the 16-byte MD5 hash.
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                }
            }
        }

        private string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Retrievs the current ZenneliaRelease from the server
        /// </summary>
        /// <param name="customerNumber"></param>
        /// <returns></returns>
        public string GetCurrentRelease(int customerNumber)
        {
            try
            {
                return _client.GetReleaseInfo(customerNumber);
            }
            catch (Exception e)
            {
                WebserviceLogger.Log(LogType.Error, e.ToString());
            }

            // An empty string, not null, signals that the service call failed.
            return "";
        }
    }
}
