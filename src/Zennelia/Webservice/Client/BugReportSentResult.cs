/*
 * Outcomes of sending a bug report; the default value is Nothing.
 */
namespace Zennelia.Webservice.Client
{
    public enum BugReportSentResult
    {
        Nothing,
        Successful,
        ServerNotReachable,
        WebserviceError,
        WrongUsage
    }
}
