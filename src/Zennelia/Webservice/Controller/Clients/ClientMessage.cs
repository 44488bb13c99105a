using System;
using System.Collections.Generic;
using System.ServiceModel;
using Zennelia.Common;
using Zennelia.Webservice.Controller.Helper;
using Zennelia.Webservice.Controller.ServiceReference;

namespace Zennelia.Webservice.Controller.Clients
{
    /// <summary>
    /// client to handle client message related stuff
    /// </summary>
    /// <seealso cref="Zennelia.Webservice.Controller.Clients.IClient" />
    public class ClientMessage : IClient, IDisposable
    {
        #region constants

        private const string EndpointSuffix = "/clientMessage";

        #endregion constants

        #region private properties
        
        /// <summary>
        /// The client to communicate with the webservice.
        /// </summary>
        private readonly ClientMessageClient _client;

        /// <summary>
        /// The customer number.
        /// </summary>
        private readonly int _customerNumber;

        #endregion private properties

        /// <summary>
        /// initializes a new instance of the client message client
        /// </summary>
        /// <param name="customerNumber"></param>
        /// <param name="binding"></param>
        /// <param name="address"></param>
        public ClientMessage(int customerNumber, BasicHttpBinding binding, string address)
        {
            // EndpointSuffix is appended directly, so the address should not end with "/".
            // Otherwise the path contains "//clientMessage".
            _client = new ClientMessageClient(binding, new EndpointAddress(address + EndpointSuffix));
            _customerNumber = customerNumber;

            Client2Service.SetNlogConfigPath(ClientServiceType.ClientMessage);
        }

        #region public methods

        /// <summary>
        /// Get all entries filtering by customer number
        /// </summary>
        /// <returns></returns>
        public List<ClientMessageData> GetClientMessages(int customerNumber, bool english)
        {
            var result = new List<ClientMessageData>();

            try
            {
                // Filters by the customerNumber parameter. The stored _customerNumber is used only
                // by GetCustomerNumber.
                var entries = _client.GetClientMessagesFiltered(new ClientMessageFilter
                {
                    CustomerNumber = customerNumber,
                    Englisch = english
                });
                foreach (var entry in entries)
                {
                    // Fields are copied one by one into the local type, so service proxy types do
                    // not leak to callers.
                    var item = new ClientMessageData
                    {
                        Id = entry.Id,
                        CustomerNumber = entry.CustomerNumber,
                        Title = entry.Title,
                        Message = entry.Message,
                        Important = entry.Important,
                        SSV = entry.SSV,
                        Link = entry.Link,
                        LinkDetailText = entry.LinkDetailText
                    };

                    result.Add(item);
                }
            }
            catch (FaultException e)
            {
                WebserviceLogger.Log(LogType.Error, e.ToString());
            }

            return result;
        }
        

        /// <summary>
        /// Get the customer number
        /// </summary>
        /// <returns></returns>
        public int GetCustomerNumber()
        {
            return _customerNumber;
        }

        /// <summary>
        /// Closes the opened webservice connection
        /// </summary>
        public void Dispose()
        {
            _client.Close();
        }

        #endregion public methods
    }
}
