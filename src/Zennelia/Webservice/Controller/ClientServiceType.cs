/*
 * Kinds of web service client, explicitly numbered 0 to 4.
 */
namespace Zennelia.Webservice.Controller
{
    public enum ClientServiceType
    {
        Common = 0,
        TicketReport = 1,
        Licence = 2,
        BugReport = 3,
        ClientMessage = 4,
    }
}
