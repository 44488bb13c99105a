/*
 * Runs the web-service clients end to end against service hosts started in the test process, then
 * checks the files those hosts wrote into their data folder. StandInFixture creates a temporary
 * root, starts the hosts on a free loopback port and points the client-side user and tmp paths at
 * its own folders. xUnit builds one fixture for the class and disposes it after the last test,
 * while the test constructor runs before every test. Each test builds a client via
 * Client2Service.GetClient or directly, calls it, and reads the stored XML back. Parallel runs are
 * switched off assembly-wide because all tests share registry values and one data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using Xunit;
using Zennelia.Webservice.Client;
using Zennelia.Webservice.Controller;
using Zennelia.Webservice.Controller.Clients;
using Registry = Zennelia.Common.Registry;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Webservice.Tests
{
    /// <summary>
    /// The web-service stand-in on a free loopback port with its own data folder; the clients find it through
    /// the registry value FavConnectionWebService in the test host's own HKCU (HOME set by the run settings).
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        /// <summary>
        /// The Guid in "N" format (32 hex digits, no dashes) gives every fixture its own root, so
        /// Dispose can delete the whole tree without touching other runs.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "Webservice.Tests." + Guid.NewGuid().ToString("N"));
        public readonly string Address;
        /// <summary>
        /// Hosts returned by Start; all of them are closed in Dispose before the folder is removed.
        /// </summary>
        private readonly List<ServiceHost> _hosts;

        public StandInFixture()
        {
            Directory.CreateDirectory(Path.Combine(Root, "user"));
            Directory.CreateDirectory(Path.Combine(Root, "tmp"));
            // Binding to port 0 lets the operating system pick an unused port; the listener is
            // stopped again so the service host can take that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = $"http://localhost:{port}/ZenneliaWebservice.svc";
            // The hosts get the data folder under Root and the address the clients will be told
            // about in the test constructor.
            _hosts = Services.WebServices.Start(Data, Address);
            // The client-side user and tmp paths point into Root, so files the clients read or
            // write there, such as GraphicsInfo.xml, are removed with the fixture.
            Registry.UserPathCU = Path.Combine(Root, "user");
            Registry.TmpPathCU = Path.Combine(Root, "tmp");
        }

        /// <summary>
        /// Computed on every call; every input file the tests place and every report the hosts
        /// store lives under this folder.
        /// </summary>
        public string Data => Path.Combine(Root, "data");

        public void Dispose()
        {
            // The hosts are closed first, then the root is deleted recursively together with
            // everything the tests and hosts left in it.
            _hosts.ForEach(h => h.Close());
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The fixture is shared by all tests of this class; the constructor below runs once per test.
    /// </summary>
    public class WebserviceTests : IClassFixture<StandInFixture>
    {
        private readonly StandInFixture _standIn;

        public WebserviceTests(StandInFixture standIn)
        {
            _standIn = standIn;
            // Clears the reset date and restores the fixture address before every test, because
            // the proxy and unreachable tests overwrite FavConnectionWebService and a failed
            // connection sets FavConnectionResetDate.
            Registry.SetSettings("FavConnectionResetDate", string.Empty);
            Registry.SetSettings("FavConnectionWebService", standIn.Address);
        }

        /// <summary>
        /// Joins the data folder with the given parts; ("Tickets", "5.xml") gives
        /// Root/data/Tickets/5.xml.
        /// </summary>
        private string DataFile(params string[] parts) => Path.Combine(new[] { _standIn.Data }.Concat(parts).ToArray());

        /// <summary>
        /// The text is stored as UTF-8 bytes, so the tests can read a stored attachment back as the
        /// same text.
        /// </summary>
        private static AttachmentData Attachment(string name, string text) =>
            new AttachmentData { FileName = name, FileData = System.Text.Encoding.UTF8.GetBytes(text) };

        /// <summary>
        /// Loads every XML file in the folder and returns the last one GetFiles lists; Last throws
        /// when the folder holds no XML file.
        /// </summary>
        private XElement LastReport(string folder) =>
            Directory.GetFiles(DataFile(folder), "*.xml").Select(XElement.Load).Last();

        [Fact]
        public void BugReport_IsKeptWithAttachmentAndActions_AsTestReportWithAgentId()
        {
            // GetClient returns a base type, so the result is cast to BugReport; the client is
            // disposed after both sends.
            using (var client = (BugReport)Client2Service.GetClient(ClientServiceType.BugReport))
            {
                var actions = new List<BugReportActionData> { new BugReportActionData { Title = "Öffnen", Message = "Projekt geöffnet" } };
                // First send without the agentID value, so this report must carry no Employee
                // attribute.
                Assert.True(client.SendBugReport(4711, "NullReferenceException", Attachment("log.txt", "Protokoll"), actions));

                // The agentID value is written only for the second send, which must then come back
                // with Employee 17.
                using (var hova = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\HOVA"))
                    hova.SetValue("agentID", 17);
                try
                {
                    Assert.True(client.SendBugReport(4711, "second", null, new List<BugReportActionData>()));
                }
                finally
                {
                    // Removed in finally so a failed send does not leave agentID behind for later
                    // tests.
                    Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\HOVA");
                }
            }

            // Report folders are named by number and sorted as integers, because string order
            // would put "10" before "9"; with folders 1 and 2, reports[Count - 2] is 1 (the first
            // send) and Last() is 2.
            var reports = Directory.GetDirectories(DataFile("BugReports")).OrderBy(d => int.Parse(Path.GetFileName(d))).ToList();
            var first = XElement.Load(Path.Combine(reports[reports.Count - 2], "BugReport.xml"));
            Assert.Equal("NullReferenceException", first.Element("Message").Value);
            // The first argument of SendBugReport, 4711, is stored as the ProgramName attribute.
            Assert.Equal("4711", (string)first.Attribute("ProgramName"));
            Assert.Equal("Projekt geöffnet", first.Element("Action").Value);
            Assert.Null(first.Attribute("Employee"));
            // The attachment is stored as its own file, under its own name, beside BugReport.xml.
            Assert.Equal("Protokoll", File.ReadAllText(Path.Combine(reports[reports.Count - 2], "log.txt")));
            Assert.Equal("17", (string)XElement.Load(Path.Combine(reports.Last(), "BugReport.xml")).Attribute("Employee"));
        }

        [Fact]
        public void Ticket_AddEditSolve_ShowsInHistory()
        {
            var client = (TicketReport)Client2Service.GetClient(ClientServiceType.TicketReport);
            // The Guid makes the title unique, so Single below finds exactly this ticket among any
            // others stored in the shared data folder.
            var reason = "Installation " + Guid.NewGuid();
            var program = new ProgramData { ProgramKey = 1, ProgramName = "Statik", ProgramVersion = "25.1" };
            var license = new LicenseData { FileName = "lic.ccr", FileContent = new byte[] { 1, 2 } };
            Assert.True(client.SendTicket(reason, program, "Absturz", "Eva", "Muster", "eva@example.org", "123", "Firma", "Kommentar", null, Attachment("a.txt", "A"), license));

            // Fetches up to 100 open tickets of the client's own customer number and picks this
            // ticket by its title.
            var open = client.GetLastTicketsByCount(client.GetCustomerNumber(), 100, Services.WebServices.StatusOpen).Single(t => t.Title == reason);
            Assert.Equal("Statik", open.Programm);

            // The edit adds text and a second attachment; both must show up in the stored ticket
            // file.
            Assert.True(client.EditTicket(open.Id, "Nachtrag", new[] { Attachment("b.txt", "B") }));
            Assert.True(client.SolveTicket(open.Id));

            // After SolveTicket the ticket must leave the open list and appear in the solved list.
            Assert.DoesNotContain(client.GetLastTicketsByCount(client.GetCustomerNumber(), 100, Services.WebServices.StatusOpen), t => t.Id == open.Id);
            Assert.Contains(client.GetLastTicketsByCount(client.GetCustomerNumber(), 100, Services.WebServices.StatusSolved), t => t.Id == open.Id);
            // Each ticket is stored as Tickets/<id>.xml; its text must hold the license file name,
            // the edit attachment and the edit text.
            var stored = XElement.Load(DataFile("Tickets", open.Id + ".xml")).ToString();
            Assert.Contains("lic.ccr", stored);
            Assert.Contains("b.txt", stored);
            Assert.Contains("Nachtrag", stored);

            // a ticket that does not exist cannot be edited or solved
            Assert.False(client.EditTicket(99999, "x", new AttachmentData[0]));
            Assert.False(client.SolveTicket(99999));
        }

        [Fact]
        public void Contacts_AddEditList()
        {
            var client = (TicketReport)Client2Service.GetClient(ClientServiceType.TicketReport);
            var contact = new ContactData { FirstName = "Max", LastName = "Muster", EMail = "max@example.org", City = "Ulm" };
            // AddContactData returns a nullable id, which is null when the add fails.
            var id = client.AddContactData(client.GetCustomerNumber(), contact);
            Assert.NotNull(id);

            // The returned id is put into the contact so the edit updates the same record instead
            // of adding a new one.
            contact.ContactId = id.Value;
            contact.LastName = "Mustermann";
            Assert.True(client.EditContactData(client.GetCustomerNumber(), contact));

            Assert.Equal("Mustermann", client.GetContacts().Single(c => c.ContactId == id).LastName);
            // GetEditContactData returns a pair: Key holds the contact data and Value tells
            // whether the id was found.
            var edit = client.GetEditContactData(id.Value);
            Assert.Equal(true, edit.Value);
            Assert.Equal("Ulm", edit.Key.City);

            // An unknown id gives Value false and a Key with empty fields, not a null Key.
            var unknown = client.GetEditContactData(99999);
            Assert.Equal(false, unknown.Value);
            Assert.Null(unknown.Key.LastName);

            // the service refuses to edit a contact that does not exist
            Assert.False(client.EditContactData(client.GetCustomerNumber(), new ContactData { ContactId = 99999, LastName = "Niemand" }));
        }

        [Fact]
        public void ContactReasons_InShellLanguage_AndStudentCheck()
        {
            // One reason file per LCID, 1033 for English and 1031 for German; with LanguageShell
            // set to 1033 the English file must be used, so reason 9 reads Other and not
            // Sonstiges.
            File.WriteAllText(DataFile("ContactReasons.1033.xml"), "<ContactReasons OtherId='9'><Reason Id='1'>Installation</Reason><Reason Id='9'>Other</Reason></ContactReasons>");
            File.WriteAllText(DataFile("ContactReasons.1031.xml"), "<ContactReasons OtherId='9'><Reason Id='1'>Installation</Reason><Reason Id='9'>Sonstiges</Reason></ContactReasons>");
            Registry.SetSettings("LanguageShell", 1033);
            var client = (TicketReport)Client2Service.GetClient(ClientServiceType.TicketReport);

            var reasons = client.GetContactReasons();
            // OtherId comes from the root attribute of the file.
            Assert.Equal(9, reasons.OtherId);
            Assert.Equal("Other", reasons.Data[9]);

            // Marks the client's own customer number as a student; the file is deleted afterwards
            // because the Common test writes its own Customers.xml.
            File.WriteAllText(DataFile("Customers.xml"), $"<Customers><Customer Number='{client.GetCustomerNumber()}' Postalcode='89073' Student='true' /></Customers>");
            Assert.True(client.GetIsStudentType());
            File.Delete(DataFile("Customers.xml"));
        }

        [Fact]
        public void FsoReport_SendsMachineDataAndAttachments()
        {
            var client = (TicketReport)Client2Service.GetClient(ClientServiceType.TicketReport);
            // The two attachments travel only as part of the report; the asserts below find their
            // names in the stored XML.
            Assert.True(client.SendFSOreport(new List<AttachmentData> { Attachment("protocol.log", "P"), Attachment("EventLog.log", "E") }));

            // The service stores the report under Reports; besides the attachment names it holds a
            // title, a CPU line and a memory line that the client adds.
            var report = LastReport("Reports").ToString();
            Assert.Contains("FSO System Report", report);
            Assert.Contains("CPU: ", report);
            Assert.Contains("Arbeitsspeicher: ", report);
            Assert.Contains("protocol.log", report);
            Assert.Contains("EventLog.log", report);
        }

        [Fact]
        public void ClientMessages_FilteredByCustomerAndLanguage()
        {
            // Message 1 has no CustomerNumber, message 2 belongs to customer 0 and message 3 to
            // customer 5, so a call for customer 0 must return 1 and 2 only.
            File.WriteAllText(DataFile("ClientMessages.de.xml"),
                "<ClientMessages><Message Id='1' Title='Alle'>Hallo</Message><Message Id='2' CustomerNumber='0' Title='Kunde' Important='true'>Ihr Text</Message>" +
                "<Message Id='3' CustomerNumber='5' Title='Andere'>x</Message></ClientMessages>");
            File.WriteAllText(DataFile("ClientMessages.en.xml"), "<ClientMessages><Message Id='4' Title='All' Link='https://example.org'>Hello</Message></ClientMessages>");

            // ClientMessages is built directly, not through GetClient; the false flag reads the
            // German file here and the true flag the English one.
            var german = new ClientMessages().GetClientMessages(0, false);
            Assert.Equal(new[] { 1, 2 }, german.Select(m => m.Id));
            // german[1] is message 2: Important comes from its attribute and Message from the
            // element text.
            Assert.True(german[1].Important);
            Assert.Equal("Ihr Text", german[1].Message);

            // For customer 5 the English file holds only message 4, which has no CustomerNumber
            // and so is shown to everyone; its Link attribute must come through.
            var english = new ClientMessages().GetClientMessages(5, true);
            Assert.Equal("https://example.org", english.Single().Link);
        }

        [Fact]
        public void Common_CustomerInformation_LicenceRequest_Sema_CurrentRelease()
        {
            var common = (Common)Client2Service.GetClient(ClientServiceType.Common);
            // Customer 4711 with postal code 89073 and SemaNumber S-1 serves the SEMA check; the
            // release file ends in a newline to show the value comes back without it.
            File.WriteAllText(DataFile("Customers.xml"), "<Customers><Customer Number='4711' Postalcode='89073' SemaNumber='S-1' /></Customers>");
            File.WriteAllText(DataFile("CurrentRelease.txt"), "2026.1\n");
            try
            {
                // Stored as CustomerInformation/4711.xml; the fifth argument becomes the
                // OperatingSystem attribute.
                common.SendCustomerInformation(4711, "2025.3", "ID-1", "SQLite", "Linux", "keiner");
                Assert.Equal("Linux", (string)XElement.Load(DataFile("CustomerInformation", "4711.xml")).Attribute("OperatingSystem"));

                common.RequestLicence(4711, 89073);
                // Assert.Single holds because no other test in this class requests a licence
                // against this data folder.
                Assert.Equal("89073", (string)XElement.Load(Assert.Single(Directory.GetFiles(DataFile("LicenceRequests")))).Attribute("Postalcode"));

                // S-1 and 89073 match the customer entry, so the out value is that customer's
                // number, 4711.
                Assert.True(common.MayRequestSEMALicence("S-1", "89073", out var knr));
                Assert.Equal(4711, knr);

                Assert.Equal("2026.1", common.GetCurrentRelease(4711));
            }
            finally
            {
                File.Delete(DataFile("Customers.xml"));
            }
        }

        [Fact]
        public void GraphicsInfo_SentOncePerContent()
        {
            // The client reads GraphicsInfo.xml from the user folder the fixture set as
            // UserPathCU.
            var file = Path.Combine(_standIn.Root, "user", "GraphicsInfo.xml");
            var common = (Common)Client2Service.GetClient(ClientServiceType.Common);
            // Counts the stored reports and gives 0 while the folder does not exist yet; counting
            // from before keeps the test independent of earlier sends.
            int Sent() => Directory.Exists(DataFile("GraphicsInfo")) ? Directory.GetFiles(DataFile("GraphicsInfo")).Length : 0;
            var before = Sent();

            // A fresh Guid makes the content new, so the first send must store a report and the
            // second, with the same content, must not.
            File.WriteAllText(file, $"<GraphicsInfo Adapter=\"{Guid.NewGuid()}\" />");
            common.SendGraphicsInfo();
            common.SendGraphicsInfo();
            Assert.Equal(before + 1, Sent());
            // The stored report must carry this machine's unique identifier.
            Assert.Contains(Zennelia.Security.UniqueIdentifier.GetValue(), LastReport("GraphicsInfo").ToString());

            // Changing the content again makes the next send store one more report, before + 2 in
            // all.
            File.WriteAllText(file, $"<GraphicsInfo Adapter=\"{Guid.NewGuid()}\" />");
            common.SendGraphicsInfo();
            Assert.Equal(before + 2, Sent());
            File.Delete(file);
        }

        [Fact]
        public void DownloadProxy_WithoutUserName_CarriesTheRequests()
        {
            // a proxy that notes each request line and answers 502; it is not asked for loopback addresses
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            // A concurrent queue, because the background task adds request lines while the test
            // thread reads them.
            var requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Accepts one connection at a time, keeps only its first line (for a proxy request
            // this holds the full target URL), answers 502 and closes; the loop never ends on its
            // own.
            System.Threading.Tasks.Task.Run(() =>
            {
                while (true)
                {
                    using (var connection = proxy.AcceptTcpClient())
                    using (var stream = connection.GetStream())
                    {
                        requests.Enqueue(new StreamReader(stream).ReadLine());
                        var answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(answer, 0, answer.Length);
                    }
                }
            });
            const string settings = @"SOFTWARE\Valsatec + Beldevan GmbH\Globals\Settings";
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(settings))
                key.SetValue("DownloadProxy", "127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
            // A non-loopback host, so the request really goes through the proxy.
            Registry.SetSettings("FavConnectionWebService", "http://webservice.example/ZenneliaWebservice.svc");
            // Saved so the finally block can put back the process-wide default proxy after
            // GetClient has run with the download proxy.
            var defaultProxy = WebRequest.DefaultWebProxy;
            try
            {
                Client2Service.GetClient(ClientServiceType.ClientMessage);
                // GetClient contacts the service at the common path; seeing that URL in a request
                // line proves the proxy carried it.
                Assert.Contains(requests, r => r.Contains("http://webservice.example/ZenneliaWebservice.svc/common"));
            }
            finally
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(settings))
                    key.DeleteValue("DownloadProxy");
                WebRequest.DefaultWebProxy = defaultProxy;
                proxy.Stop();
            }
        }

        [Fact]
        public void ServiceUnreachable_NoClient_NoMessages_SendFails()
        {
            // A free port whose listener is stopped again, so nothing answers at this address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var deadAddress = $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/ZenneliaWebservice.svc";
            listener.Stop();
            Registry.SetSettings("FavConnectionWebService", deadAddress);

            // With the service unreachable GetClient returns null instead of throwing.
            Assert.Null(Client2Service.GetClient(ClientServiceType.TicketReport));
            // The failed attempt clears FavConnectionWebService, so the stored empty value comes
            // back instead of the "unset" default, and it records a reset date.
            Assert.Equal(string.Empty, Registry.GetSettings("FavConnectionWebService", "unset"));
            Assert.NotEqual(string.Empty, Registry.GetSettings("FavConnectionResetDate", string.Empty));
            // ClientMessages also gives null rather than an empty list when the service cannot be
            // reached.
            Assert.Null(new ClientMessages().GetClientMessages(0, false));

            // A client built directly with a plain binding and the dead address: SendBugReport
            // reports the failure as false.
            var client = new BugReport(0, new BasicHttpBinding(), deadAddress);
            Assert.False(client.SendBugReport(1, "x", null, new List<BugReportActionData>()));
        }
    }
}
