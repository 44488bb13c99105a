// Stand-in for the product's web services (ZenneliaWebservice.svc: common, bugReport, ticketReport, clientMessage).
// It keeps what it receives in its data folder and answers from it; customers, the current release, client
// messages and contact reasons come from files placed in that folder (see the README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Zennelia.Webservice.Controller.ServiceReference;

namespace Services
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class WebServices : ICommon, IBugReport, ITicketReport, IClientMessage
    {
        /// <summary>
        /// Ticket states: a ticket starts open and is solved by SolveTicket.
        /// </summary>
        public const int StatusOpen = 0;
        public const int StatusSolved = 1;

        private readonly string _dataFolder;

        public WebServices(string dataFolder)
        {
            _dataFolder = dataFolder;
        }

        /// <summary>
        /// Hosts the four services below the base address, e.g. http://localhost:8733/ZenneliaWebservice.svc/common,
        /// one host each (Mono serves only the first of several HTTP endpoints of one host).
        /// </summary>
        public static List<ServiceHost> Start(string dataFolder, string baseAddress)
        {
            Directory.CreateDirectory(dataFolder);
            var services = new WebServices(dataFolder);
            var binding = new BasicHttpBinding
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
            var endpoints = new Dictionary<Type, string>
            {
                { typeof(ICommon), "common" },
                { typeof(IBugReport), "bugReport" },
                { typeof(ITicketReport), "ticketReport" },
                { typeof(IClientMessage), "clientMessage" }
            };
            var hosts = new List<ServiceHost>();
            foreach (var endpoint in endpoints)
            {
                var host = new ServiceHost(services);
                host.AddServiceEndpoint(endpoint.Key, binding, baseAddress.TrimEnd('/') + "/" + endpoint.Value);
                host.Open();
                hosts.Add(host);
            }
            return hosts;
        }

        #region common

        public bool CheckConnectivity(int customerNumber)
        {
            return true;
        }

        public void SetCustomerReleaseInformation(int customerNumber, string release, string zenneliaId)
        {
            throw new FaultException("SetCustomerReleaseInformation is not supported.");
        }

        public void SendCustomerInformation(int customerNumber, string release, string zenneliaId, string provider, string os, string antivirus)
        {
            SaveCustomerInformation(customerNumber, new XAttribute("Release", release ?? ""), new XAttribute("ZenneliaId", zenneliaId ?? ""),
                new XAttribute("Provider", provider ?? ""), new XAttribute("OperatingSystem", os ?? ""), new XAttribute("Antivirus", antivirus ?? ""));
        }

        public void SendGraphicsInfo(GraphicsInfo graphicsInfo)
        {
            Save("GraphicsInfo", NextId("GraphicsInfo"), graphicsInfo);
        }

        public string GetReleaseInfo(int customerNUmber)
        {
            var file = DataFile("CurrentRelease.txt");
            return File.Exists(file) ? File.ReadAllText(file).Trim() : "";
        }

        /// <summary>
        /// The request is kept; it is accepted when the customer is known with that postal code.
        /// </summary>
        public bool RequestLicence(int customerNUmber, int postalcode)
        {
            var accepted = Customers().Any(c => (int?)c.Attribute("Number") == customerNUmber && (string)c.Attribute("Postalcode") == postalcode.ToString());
            var request = new XElement("LicenceRequest", new XAttribute("CustomerNumber", customerNUmber), new XAttribute("Postalcode", postalcode),
                new XAttribute("Date", DateTime.Now), new XAttribute("Accepted", accepted));
            request.Save(Path.Combine(Folder("LicenceRequests"), NextId("LicenceRequests") + ".xml"));
            return accepted;
        }

        public int? MayRequestSEMALicence(string semaCustomerNumber, string postalcode)
        {
            return (int?)Customers().FirstOrDefault(c => (string)c.Attribute("SemaNumber") == semaCustomerNumber && (string)c.Attribute("Postalcode") == postalcode)?.Attribute("Number");
        }

        #endregion common

        #region bug report

        public void SendBugreport(int prgKey, string programName, string exceptionMessage, int customerNumber, string programVersion, string releaseVersion, AttachmentData attachment, List<BugReportAction> bugReportActions)
        {
            SaveBugReport(prgKey, programName, exceptionMessage, customerNumber, programVersion, releaseVersion, attachment, bugReportActions, null);
        }

        public void SendTestBugreport(int prgKey, string programName, string exceptionMessage, int customerNumber, string programVersion, string releaseVersion, AttachmentData attachment, List<BugReportAction> bugReportActions, int employee)
        {
            SaveBugReport(prgKey, programName, exceptionMessage, customerNumber, programVersion, releaseVersion, attachment, bugReportActions, employee);
        }

        public SendBugReportResponse SendBugReport1(SendBugReportRequest request)
        {
            throw new FaultException("The message form of SendBugReport is not supported.");
        }

        public SendTestBugReportResponse SendTestBugReport1(SendTestBugReportRequest request)
        {
            throw new FaultException("The message form of SendTestBugReport is not supported.");
        }

        private void SaveBugReport(int prgKey, string programName, string exceptionMessage, int customerNumber, string programVersion, string releaseVersion, AttachmentData attachment, List<BugReportAction> actions, int? employee)
        {
            var folder = Path.Combine(Folder("BugReports"), NextId("BugReports").ToString());
            Directory.CreateDirectory(folder);
            var report = new XElement("BugReport",
                new XAttribute("ProgramKey", prgKey), new XAttribute("ProgramName", programName ?? ""), new XAttribute("CustomerNumber", customerNumber),
                new XAttribute("ProgramVersion", programVersion ?? ""), new XAttribute("ReleaseVersion", releaseVersion ?? ""), new XAttribute("Date", DateTime.Now),
                new XElement("Message", exceptionMessage ?? ""),
                (actions ?? new List<BugReportAction>()).Select(a => new XElement("Action", new XAttribute("Title", a.Title ?? ""), a.Message ?? "")));
            if (employee.HasValue)
                report.Add(new XAttribute("Employee", employee.Value));
            if (attachment != null)
            {
                var fileName = Path.GetFileName(attachment.FileName ?? "attachment");
                report.Add(new XElement("Attachment", fileName));
                File.WriteAllBytes(Path.Combine(folder, fileName), attachment.FileContent ?? new byte[0]);
            }
            report.Save(Path.Combine(folder, "BugReport.xml"));
        }

        #endregion bug report

        #region ticket report

        public void AddTicketItem(TicketData ticket)
        {
            ticket.TicketId = NextId("Tickets");
            ticket.Status = StatusOpen;
            Save("Tickets", ticket.TicketId, ticket);
        }

        /// <summary>
        /// A ticket entered for a hotline employee is kept like any ticket; the employee goes into its action list.
        /// </summary>
        public void AddTestingTicketItem(TicketData ticket, int employee)
        {
            ticket.Actions = ticket.Actions ?? new List<ActionData>();
            ticket.Actions.Add(new ActionData { ActionText = "Hotline: " + employee, CreateDate = DateTime.Now });
            AddTicketItem(ticket);
        }

        /// <summary>
        /// Adds the actions and attachments to the customer's ticket.
        /// </summary>
        public void EditTicketItem(TicketData ticket)
        {
            var stored = LoadTicket(ticket.TicketId, ticket.CustomerNumber);
            stored.Actions.AddRange(ticket.Actions ?? new List<ActionData>());
            stored.Attachments.AddRange(ticket.Attachments ?? new List<AttachmentData>());
            Save("Tickets", stored.TicketId, stored);
        }

        public void SolveTicket(int hotlineId, int customerNumber)
        {
            var stored = LoadTicket(hotlineId, customerNumber);
            stored.Status = StatusSolved;
            Save("Tickets", stored.TicketId, stored);
        }

        /// <summary>
        /// A known contact comes with true, an unknown one is null with false.
        /// </summary>
        public KeyValuePair<ContactData, bool?> GetEditContactData(int contactNumber)
        {
            var contact = Contacts().FirstOrDefault(c => c.Value.ContactId == contactNumber).Value;
            return new KeyValuePair<ContactData, bool?>(contact, contact != null);
        }

        public int AddContactData(int customerNumber, ContactData contactData)
        {
            contactData.ContactId = NextId("Contacts");
            Save("Contacts", contactData.ContactId, contactData, customerNumber);
            return contactData.ContactId;
        }

        /// <summary>
        /// The contact is found by its id and stays with the customer it was added for.
        /// </summary>
        public void EditContactData(int customerNumber, ContactData contactData)
        {
            var stored = Contacts().FirstOrDefault(c => c.Value.ContactId == contactData.ContactId);
            if (stored.Value == null)
                throw new FaultException($"Contact {contactData.ContactId} does not exist.");
            Save("Contacts", contactData.ContactId, contactData, stored.Key);
        }

        public List<TicketData> GetLastTicketsByCount(int customerNumber, int count, int status)
        {
            return Tickets(customerNumber).Where(t => t.Status == status).OrderByDescending(t => t.ContactTime).Take(count).ToList();
        }

        public List<TicketData> GetLastTicketsByDateSpan(int customerNumber, DateTime from, DateTime to)
        {
            throw new FaultException("GetLastTicketsByDateSpan is not supported.");
        }

        public List<ContactData> GetContactsByCustomerNumber(int custNbr)
        {
            return Contacts().Where(c => c.Key == custNbr).Select(c => c.Value).OrderBy(c => c.ContactId).ToList();
        }

        /// <summary>
        /// Read from ContactReasons.LCID.xml: &lt;ContactReasons OtherId="9"&gt;&lt;Reason Id="1"&gt;text&lt;/Reason&gt;...
        /// </summary>
        public LocalizationData GetContactReasons(int lcid)
        {
            var file = DataFile($"ContactReasons.{lcid}.xml");
            var data = new LocalizationData { Data = new Dictionary<int, string>() };
            if (File.Exists(file))
            {
                var reasons = XElement.Load(file);
                data.OtherId = (int?)reasons.Attribute("OtherId") ?? 0;
                foreach (var reason in reasons.Elements("Reason"))
                    data.Data[(int)reason.Attribute("Id")] = reason.Value;
            }
            return data;
        }

        public bool GetIsStudentType(int custNbr)
        {
            return Customers().Any(c => (int?)c.Attribute("Number") == custNbr && ((bool?)c.Attribute("Student") ?? false));
        }

        /// <summary>
        /// System reports are kept apart from the tickets.
        /// </summary>
        public void AddReportItem(TicketData ticket)
        {
            ticket.TicketId = NextId("Reports");
            Save("Reports", ticket.TicketId, ticket);
        }

        #endregion ticket report

        #region client message

        public List<ClientMessageData> GetClientMessages()
        {
            return ClientMessages("de").Concat(ClientMessages("en")).ToList();
        }

        /// <summary>
        /// The messages of the language that are for everyone or for this customer.
        /// </summary>
        public List<ClientMessageData> GetClientMessagesFiltered(ClientMessageFilter filter)
        {
            return ClientMessages(filter.Englisch ? "en" : "de")
                .Where(m => m.CustomerNumber == null || m.CustomerNumber == filter.CustomerNumber).ToList();
        }

        /// <summary>
        /// Read from ClientMessages.de.xml or .en.xml: &lt;ClientMessages&gt;&lt;Message Id="1" CustomerNumber=""
        /// Title="" Link="" LinkDetailText="" Important="false" SSV="false"&gt;text&lt;/Message&gt;...
        /// </summary>
        private IEnumerable<ClientMessageData> ClientMessages(string language)
        {
            var file = DataFile($"ClientMessages.{language}.xml");
            if (!File.Exists(file))
                return new ClientMessageData[0];
            return XElement.Load(file).Elements("Message").Select(m => new ClientMessageData
            {
                Id = (int)m.Attribute("Id"),
                CustomerNumber = (int?)m.Attribute("CustomerNumber"),
                Title = (string)m.Attribute("Title"),
                Message = m.Value,
                Link = (string)m.Attribute("Link"),
                LinkDetailText = (string)m.Attribute("LinkDetailText"),
                Important = (bool?)m.Attribute("Important") ?? false,
                SSV = (bool?)m.Attribute("SSV") ?? false
            }).ToList();
        }

        #endregion client message

        #region data folder

        private string DataFile(string name)
        {
            return Path.Combine(_dataFolder, name);
        }

        private string Folder(string name)
        {
            var folder = DataFile(name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The next number after the highest one kept in the folder (files "N.xml", "N.customer.xml" or folders "N").
        /// </summary>
        private int NextId(string folder)
        {
            return Directory.EnumerateFileSystemEntries(Folder(folder))
                .Select(e => int.TryParse(Path.GetFileName(e).Split('.')[0], out var id) ? id : 0)
                .DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// Customers.xml: &lt;Customers&gt;&lt;Customer Number="" Postalcode="" SemaNumber="" Student="false" /&gt;...
        /// </summary>
        private IEnumerable<XElement> Customers()
        {
            var file = DataFile("Customers.xml");
            return File.Exists(file) ? XElement.Load(file).Elements("Customer") : new XElement[0];
        }

        private void SaveCustomerInformation(int customerNumber, params XAttribute[] values)
        {
            var file = Path.Combine(Folder("CustomerInformation"), customerNumber + ".xml");
            var information = File.Exists(file) ? XElement.Load(file) : new XElement("CustomerInformation", new XAttribute("CustomerNumber", customerNumber));
            foreach (var value in values)
                information.SetAttributeValue(value.Name, value.Value);
            information.SetAttributeValue("Date", DateTime.Now);
            information.Save(file);
        }

        private void Save<T>(string folder, int id, T item, int? customerNumber = null)
        {
            var file = Path.Combine(Folder(folder), customerNumber.HasValue ? $"{id}.{customerNumber}.xml" : $"{id}.xml");
            using (var writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
                new DataContractSerializer(typeof(T)).WriteObject(writer, item);
        }

        private static T Load<T>(string file)
        {
            using (var reader = XmlReader.Create(file))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
        }

        private IEnumerable<TicketData> Tickets(int customerNumber)
        {
            return Directory.EnumerateFiles(Folder("Tickets"), "*.xml").Select(Load<TicketData>).Where(t => t.CustomerNumber == customerNumber);
        }

        private TicketData LoadTicket(int ticketId, int customerNumber)
        {
            var file = Path.Combine(Folder("Tickets"), ticketId + ".xml");
            var ticket = File.Exists(file) ? Load<TicketData>(file) : null;
            if (ticket == null || ticket.CustomerNumber != customerNumber)
                throw new FaultException($"Ticket {ticketId} of customer {customerNumber} does not exist.");
            ticket.Actions = ticket.Actions ?? new List<ActionData>();
            ticket.Attachments = ticket.Attachments ?? new List<AttachmentData>();
            return ticket;
        }

        /// <summary>
        /// The contacts with the customer they belong to (files "ID.CUSTOMER.xml").
        /// </summary>
        private IEnumerable<KeyValuePair<int, ContactData>> Contacts()
        {
            return Directory.EnumerateFiles(Folder("Contacts"), "*.xml")
                .Select(f => new KeyValuePair<int, ContactData>(int.Parse(Path.GetFileName(f).Split('.')[1]), Load<ContactData>(f)));
        }

        #endregion data folder
    }
}
