using System.Collections.Generic;
using Zennelia.Webservice.Controller;
using Zennelia.Webservice.Controller.Clients;

namespace Zennelia.Webservice.Client
{
    /// <summary>
    /// Client messages for the info tile of the start window
    /// </summary>
    public class ClientMessages
    {
        /// <summary>
        /// Gets the messages for the customer in German or English
        /// </summary>
        /// <returns>The messages, or null if the webservice is not reachable</returns>
        public List<ClientMessageData> GetClientMessages(int customerNumber, bool english)
        {
            using (var client = Client2Service.GetClient(ClientServiceType.ClientMessage) as ClientMessage)
                return client?.GetClientMessages(customerNumber, english);
        }
    }
}
