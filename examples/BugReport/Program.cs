// Example: sends a bug report with an optional attachment to the web service.
// Usage: BugReportExample.exe [WEBSERVICE-ADDRESS] [FILE]; the address is stored as FavConnectionWebService,
// the registry value the clients try first.
using System;
using System.Collections.Generic;
using System.IO;
using Zennelia.Webservice.Controller;
using Zennelia.Webservice.Controller.Clients;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length > 0)
            Zennelia.Common.Registry.SetSettings("FavConnectionWebService", args[0]);

        if (!(Client2Service.GetClient(ClientServiceType.BugReport) is BugReport client))
        {
            Console.WriteLine("Web service not reachable.");
            return 1;
        }

        AttachmentData attachment = null;
        if (args.Length > 1)
            attachment = new AttachmentData { FileName = Path.GetFileName(args[1]), FilePath = args[1], FileData = File.ReadAllBytes(args[1]) };

        var actions = new List<BugReportActionData> { new BugReportActionData { Title = "Example", Message = "BugReportExample started" } };
        using (client)
        {
            var sent = client.SendBugReport(0, new InvalidOperationException("Example error").ToString(), attachment, actions);
            Console.WriteLine(sent ? "Bug report sent." : "Sending the bug report failed.");
            return sent ? 0 : 1;
        }
    }
}
