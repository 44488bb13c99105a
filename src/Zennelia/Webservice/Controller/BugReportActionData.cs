namespace Zennelia.Webservice.Controller
{
    /// <summary>
    /// An action the user performed before the bug ocurred.
    /// </summary>
    public class BugReportActionData
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }
}
