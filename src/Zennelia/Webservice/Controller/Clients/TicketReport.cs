/*
 * Wraps a web service client for support tickets: it sends new tickets and system reports, edits
 * and solves tickets, and reads and writes contact data for one fixed customer number. The
 * constructor builds the client for the given address plus "/ticketReport" and prepares an empty
 * shared _ticket. SendTicket and SendFSOreport fill that shared ticket, send it, and replace it
 * with a fresh one only after a successful call. Service calls catch FaultException, log it
 * through WebserviceLogger and return a fallback value (false, null, an empty list or empty data)
 * instead of throwing. Ticket action text carries a block of machine details gathered from WMI,
 * ComputerInfo, Screen and CustomerData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using JALDERO.DB.Interface;
using JALDERO.DB.Provider.OleDb;
using JALDERO.DB.Provider.SQLite;
using Zennelia.Webservice.Controller.Helper;
using Zennelia.Webservice.Controller.ServiceReference;
using Microsoft.VisualBasic.Devices;
using NLog;

namespace Zennelia.Webservice.Controller.Clients
{
    public class TicketReport : IClient
    {

        private readonly TicketReportClient _client;

        private readonly int _customerNumber = default(int);
        /// <summary>
        /// Shared by SendTicket and SendFSOreport; a failed send leaves its contents in place, and
        /// the next send overwrites most fields.
        /// </summary>
        private TicketData _ticket;

        private const string EndpointSuffix = "/ticketReport";

        public TicketReport(int customerNumber, BasicHttpBinding binding, string address)
        {
            _customerNumber = customerNumber;
            // The suffix is appended to the address as given, so an address ending in "/svc" gives
            // ".../svc/ticketReport"; a trailing slash on the address would produce a double
            // slash.
            _client = new TicketReportClient(binding, new EndpointAddress($"{address}{EndpointSuffix}"));
            _ticket = new TicketData { Attachments = new List<ServiceReference.AttachmentData>(), Actions = new List<ActionData>() };
            Client2Service.SetNlogConfigPath(ClientServiceType.TicketReport);
        }

        private void SetProgramData(ProgramData program) {
            _ticket.Program = program.ProgramName;
            _ticket.Version = program.ProgramVersion;
        }

        /// <summary>
        /// Builds a new list with at most two entries, license first and attachment second. When
        /// both are null it returns early and _ticket.Attachments keeps whatever it already held.
        /// </summary>
        private void AddAttachments(AttachmentData attachmentItem, LicenseData license) {

            if (attachmentItem == null && license == null) 
                return;

            var attachments = new List<ServiceReference.AttachmentData>();

            if (license != null) {
                attachments.Add(new ServiceReference.AttachmentData{
                    FileContent = license.FileContent,
                    FileName = license.FileName
                });
            }

            if (attachmentItem != null) {
                attachments.Add(new ServiceReference.AttachmentData {
                    FileContent = attachmentItem.FileData,
                    FileName = attachmentItem.FileName
                });
            }

            _ticket.Attachments = attachments;
        }

        /// <summary>
        /// Fills the shared ticket, adds an action only when there is text, attaches files, and
        /// sends. A registry hotline number switches the call to the testing endpoint. Returns
        /// false after logging on any exception.
        /// </summary>
        public bool SendTicket(string contactReason, ProgramData program, string title, string firstname, string lastname, string mail,
            string phone, string company, string comment, AdditionalCustomerInfo additionalCustomerInfo, AttachmentData attachment, LicenseData license = null)
        {
            // One timestamp is used for both ContactTime and the action's CreateDate, so the two
            // always match.
            var contactTime = DateTime.Now;

            SetProgramData(program);
            _ticket.CustomerNumber = _customerNumber;
            _ticket.ContactReason = contactReason;
            _ticket.ContactTime = contactTime;
            _ticket.Title = title;
            _ticket.FirstName = firstname;
            _ticket.LastName = lastname;
            _ticket.Mail = mail;
            _ticket.CompanyName = company;
            _ticket.Phone = phone;
            // A new list, so an action left by an earlier failed call is not sent again.
            _ticket.Actions = new List<ActionData>();
            var actiontext = GetActiontext(comment, additionalCustomerInfo);

            // An empty comment together with null additionalCustomerInfo gives an empty string, so
            // the ticket has no action.
            if (!string.IsNullOrEmpty(actiontext))
            {
                _ticket.Actions.Add(new ActionData
                {
                    ActionText = actiontext,
                    CreateDate = contactTime
                });
            }

            AddAttachments(attachment, license);

            try
            {
                // With a number present, the reason gets an "(intern) " prefix and goes to
                // AddTestingTicketItem; for example, "Lizenz" becomes "(intern) Lizenz".
                var hotlineNumber = Registry.ReadHovaNumberFromRegistry();

                if (!hotlineNumber.HasValue)
                {
                    _client.AddTicketItem(_ticket);
                }
                else
                {
                    //Hotline-Ansprechpartner aus der registry einstellen
                    _ticket.ContactReason = "(intern) " + _ticket.ContactReason;
                    _client.AddTestingTicketItem(_ticket, hotlineNumber.Value);
                }

                //Grafikinformation noch senden?
                Common WsCommon = new Common();
                // This runs inside the same try, so an exception here also returns false even
                // though the ticket call has already completed.
                WsCommon.SendGraphicsInfo();
            }
            catch (FaultException fex)
            {
                // All three catch blocks log the full exception text the same way and return
                // false.
                WebserviceLogger.Log(LogType.Error, fex.ToString());
                return false;
            }
            catch (EndpointNotFoundException ex)
            {
                WebserviceLogger.Log(LogType.Error,ex.ToString());
                return false;
            }
            catch (Exception ex) {
                WebserviceLogger.Log(LogType.Error, ex.ToString());
                return false;
            }

            // The shared ticket is reset only here on the success path.
            _ticket = new TicketData{ Attachments = new List<ServiceReference.AttachmentData>(), Actions = new List<ActionData>()};
            WebserviceLogger.Log(LogType.Info,"Ticket sucessfully sent");
            return true;
        }

        /// <summary>
        /// Returns the comment followed by two blank-line breaks, then a machine-detail block when
        /// additionalCustomerInfo is not null. For example, the comment "Absturz" with null info
        /// gives "Absturz" plus two NewLines.
        /// </summary>
        private string GetActiontext(string comment, AdditionalCustomerInfo additionalCustomerInfo)
        {
            var result = "";

            if (!string.IsNullOrEmpty(comment))
                result += $"{comment}{System.Environment.NewLine}{System.Environment.NewLine}";

            if (additionalCustomerInfo != null)
            {
                // ComputerInfo supplies total physical memory in bytes; the WMI query reads only
                // the first processor, and `using var` disposes the searcher, collection and
                // object when the method ends.
                var computerInfo = new ComputerInfo();
                using var processorSearcher = new ManagementObjectSearcher("select * from Win32_Processor");
                using var processors = processorSearcher.Get();
                using var firstPU = processors.Cast<ManagementObject>().FirstOrDefault();

                // The monitor part lists width/height per screen; for example, two screens at
                // 1920x1080 and 1280x1024 give "2(1920/1080, 1280/1024)". The CPU line is left out
                // when WMI returns no processor.
                result =
                    $"{result}Releaseversion: {additionalCustomerInfo.ReleaseVersion}{System.Environment.NewLine}" +
                    $"Windows: {additionalCustomerInfo.OperatingSystem} {GetBitSystem(additionalCustomerInfo.Is64Bit)}{System.Environment.NewLine}" +
                    $"Datenverwaltung: {additionalCustomerInfo.DbAdministration}{System.Environment.NewLine}" +
                    $"Provider/Servername: {additionalCustomerInfo.Provider}{System.Environment.NewLine}" +
                    $"Drucker: {additionalCustomerInfo.Printer}{System.Environment.NewLine}" +
                    $"Grafikkarte: {additionalCustomerInfo.VideoCard}{System.Environment.NewLine}" +
                    $"{(firstPU != null ? $"CPU: {firstPU["Name"]}{System.Environment.NewLine}" : "")}" +
                    $"Arbeitsspeicher: {computerInfo.TotalPhysicalMemory}{System.Environment.NewLine}" +
                    $"Hardware-Beschleuning: {CustomerData.GetHwAcceleration()}{System.Environment.NewLine}" +
                    $"Anzahl Monitore: {Screen.AllScreens.Length}({string.Join(", ", Screen.AllScreens.Select(c => c.Bounds.Width + "/" + c.Bounds.Height))}){System.Environment.NewLine}" +
                    $"Antivirus: {additionalCustomerInfo.Antivirus}";

                // Environment here is a different class from System.Environment, which the code
                // writes out in full for NewLine.
                if (!string.IsNullOrEmpty(Environment.BasePath)) result += $"{System.Environment.NewLine}ZENNELIA Basis-Pfad: {Environment.BasePath}";
                else result += $"{System.Environment.NewLine}ZENNELIA Basis-Pfad: nicht gesetzt";

                if (!string.IsNullOrEmpty(Environment.UserPathCU)) result += $"{System.Environment.NewLine}ZENNELIA User-Pfad: {Environment.UserPathCU}";
                else result += $"{System.Environment.NewLine}ZENNELIA User-Pfad: nicht gesetzt";

                if (!string.IsNullOrEmpty(Environment.TmpPath)) result += $"{System.Environment.NewLine}ZENNELIA TMP-Pfad: {Environment.TmpPath}";
                else result += $"{System.Environment.NewLine}ZENNELIA TMP-Pfad: nicht gesetzt";

                // With no user path there is no file name, and the graphics section is skipped.
                var filename = Environment.UserPathCU == null ? null : Path.Combine(Environment.UserPathCU, "GraphicsInfo.xml");

                if (filename != null && File.Exists(filename))
                {
                    var gInfo = File.ReadAllText(filename);
                    // Puts each attribute on its own indented line; for example, `a="1" b="2"`
                    // becomes `a="1"`, a line break, a tab and `b="2"`.
                    gInfo = gInfo.Replace("\" ", "\"\r\n\t");
                    result += $"{System.Environment.NewLine}{gInfo}";
                }
            }

            return result;
        }

        /// <summary>
        /// Sends a system report with a fixed program "Service" and a fixed reason, with no
        /// contact. The action text is built from CustomerData the same way GetActiontext builds
        /// it, but without a comment or the graphics file.
        /// </summary>
        public bool SendFSOreport(List<AttachmentData> attachmentData)
        {
            var contactTime = DateTime.Now;

            _ticket.Program = "Service";
            _ticket.Version = "";
            _ticket.CustomerNumber = _customerNumber;
            _ticket.ContactReason = "FSO System Report";
            _ticket.ContactTime = contactTime;
            // The report carries no contact, and this also clears a contact left on the shared
            // ticket.
            _ticket.Contact = null;

            _ticket.Actions = new List<ActionData>();
            var actiontext = "";

            // The release version, provider/server and data administration fields are filled from
            // CustomerData here, and they overwrite any values in the returned object.
            var aci = CustomerData.GetAdditionalCustomerInfo();
            aci.ReleaseVersion = CustomerData.GetReleaseVersion();
            aci.Provider = $"{CustomerData.GetProvider()}/{CustomerData.GetServerName()}";
            aci.DbAdministration = CustomerData.GetDataAdministration();

            var computerInfo = new ComputerInfo();
            using var processorSearcher = new ManagementObjectSearcher("select * from Win32_Processor");
            using var processors = processorSearcher.Get();
            using var firstPU = processors.Cast<ManagementObject>().FirstOrDefault();

            // actiontext is still empty at this point, so prefixing it with itself adds nothing.
            actiontext +=
                $"{actiontext}Releaseversion: {aci.ReleaseVersion}{System.Environment.NewLine}" +
                $"Windows: {aci.OperatingSystem} {GetBitSystem(aci.Is64Bit)}{System.Environment.NewLine}" +
                $"Datenverwaltung: {aci.DbAdministration}{System.Environment.NewLine}" +
                $"Provider/Servername: {aci.Provider}{System.Environment.NewLine}" +
                $"Drucker: {aci.Printer}{System.Environment.NewLine}" +
                $"Grafikkarte: {aci.VideoCard}{System.Environment.NewLine}" +
                $"{(firstPU != null ? $"CPU: {firstPU["Name"]}{System.Environment.NewLine}" : "")}" +
                $"Arbeitsspeicher: {computerInfo.TotalPhysicalMemory}{System.Environment.NewLine}" +
                $"Hardware-Beschleunigung: {CustomerData.GetHwAcceleration()}{System.Environment.NewLine}" +
                $"Anzahl Monitore: {Screen.AllScreens.Length}({string.Join(", ", Screen.AllScreens.Select(c => c.Bounds.Width + "/" + c.Bounds.Height))}){System.Environment.NewLine}" +
                $"Antivirus: {aci.Antivirus}";

            if (!string.IsNullOrEmpty(Environment.BasePath)) actiontext += $"{System.Environment.NewLine}ZENNELIA Basis-Pfad: {Environment.BasePath}";
            else actiontext += $"{System.Environment.NewLine}ZENNELIA Basis-Pfad: nicht gesetzt";

            if (!string.IsNullOrEmpty(Environment.UserPathCU)) actiontext += $"{System.Environment.NewLine}ZENNELIA User-Pfad: {Environment.UserPathCU}";
            else actiontext += $"{System.Environment.NewLine}ZENNELIA User-Pfad: nicht gesetzt";

            if (!string.IsNullOrEmpty(Environment.TmpPath)) actiontext += $"{System.Environment.NewLine}ZENNELIA TMP-Pfad: {Environment.TmpPath}";
            else actiontext += $"{System.Environment.NewLine}ZENNELIA TMP-Pfad: nicht gesetzt";

            _ticket.Actions.Add(new ActionData {
                ActionText = actiontext,
                CreateDate = contactTime
            });

            var attachments = new List<ServiceReference.AttachmentData> ();

            // attachmentData must not be null, because Any runs outside the try. An empty list
            // leaves _ticket.Attachments unchanged.
            if (attachmentData.Any()) {

                foreach (var a in attachmentData) {
                    attachments.Add(new ServiceReference.AttachmentData {
                        FileContent = a.FileData,
                        FileName = a.FileName
                    });
                }

                _ticket.Attachments = attachments;
            }

            try
            {
                // Unlike SendTicket, there is no hotline switch and no graphics info call.
                _client.AddReportItem(_ticket);
            }
            catch (FaultException fex)
            {
                WebserviceLogger.Log(LogType.Error, fex.ToString());
                return false;
            }
            catch (EndpointNotFoundException ex)
            {
                WebserviceLogger.Log(LogType.Error, ex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                WebserviceLogger.Log(LogType.Error, ex.ToString());
                return false;
            }

            _ticket = new TicketData { Attachments = new List<ServiceReference.AttachmentData>(), Actions = new List<ActionData>() };
            WebserviceLogger.Log(LogType.Info, "Ticket sucessfully sent");
            return true;
        }
        
        /// <summary>
        /// Copies the caller's contact into the service's ContactData type and returns the number
        /// the service assigns. It returns null after logging a FaultException; other exceptions
        /// reach the caller.
        /// </summary>
        public int? AddContactData(int customerNumber, ContactData contactData) {
            int? number = null;

            try {
                //entfernung des Namespace
                var contactDataNameSpace = new ServiceReference.ContactData {
                    ContactId = contactData.ContactId,
                    Salutation = contactData.Salutation, 
                    Title = contactData.Title, 
                    FirstName = contactData.FirstName,
                    LastName = contactData.LastName, 
                    EMail = contactData.EMail, 
                    City = contactData.City,
                    Phone = contactData.Phone, 
                    Postalcode = contactData.Postalcode, 
                    Street = contactData.Street,
                    CountryId = contactData.CountryId
                };

                number = _client.AddContactData(customerNumber, contactDataNameSpace);
            }
            catch (FaultException fex) {
                WebserviceLogger.Log(LogType.Error, fex.ToString());
            }

            return number;
        }
        /// <summary>
        /// Faults are logged and give false, so the caller can tell whether the edit took place.
        /// </summary>
        public bool EditContactData(int contactNumber, ContactData contactData) {
            try {
                var contactDataNameSpace = new ServiceReference.ContactData {
                    ContactId = contactData.ContactId,
                    Salutation = contactData.Salutation, 
                    Title = contactData.Title, 
                    FirstName = contactData.FirstName,
                    LastName = contactData.LastName, 
                    EMail = contactData.EMail, 
                    City = contactData.City,
                    Phone = contactData.Phone, 
                    Postalcode = contactData.Postalcode, 
                    Street = contactData.Street,
                    CountryId = contactData.CountryId
                };

                _client.EditContactData(contactNumber, contactDataNameSpace);
            }
            catch (FaultException fex)
            {
                WebserviceLogger.Log(LogType.Error, fex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a copied contact with the service's flag when the service gives a contact and a
        /// flag of true or null. It returns an empty contact with false otherwise, and null with
        /// null after a fault.
        /// </summary>
        public KeyValuePair<ContactData, bool?> GetEditContactData(int contactNumber)
        {
            try {
                var serviceResult = _client.GetEditContactData(contactNumber);

                // For example, a contact with Value false yields (new ContactData(), false), and a
                // contact with Value null yields (copy, null).
                if (serviceResult.Key != null && (serviceResult.Value == true || serviceResult.Value == null)) {
                    var newContactData = new ContactData {
                        ContactId = serviceResult.Key.ContactId,
                        Salutation = serviceResult.Key.Salutation,
                        Title = serviceResult.Key.Title,
                        FirstName = serviceResult.Key.FirstName,
                        LastName = serviceResult.Key.LastName,
                        EMail = serviceResult.Key.EMail,
                        City = serviceResult.Key.City,
                        Phone = serviceResult.Key.Phone,
                        Postalcode = serviceResult.Key.Postalcode,
                        Street = serviceResult.Key.Street,
                        CountryId = serviceResult.Key.CountryId,
                    };

                    return new KeyValuePair<ContactData, bool?>(newContactData, serviceResult.Value);
                }

                return new KeyValuePair<ContactData, bool?>(new ContactData(), false);
            }
            catch (FaultException fex) {
                WebserviceLogger.Log(LogType.Error, fex.ToString());
                return new KeyValuePair<ContactData, bool?>(null, null);
            }
        }

        /// <summary>
        /// Maps the flag to the label used in the Windows line of the action text.
        /// </summary>
        private string GetBitSystem(bool is64Bit) {
            string bit = "32-Bit";

            if (is64Bit) {
                bit = "64-Bit";
            }

            return bit;
        }

        /// <summary>
        /// Builds its own ticket and leaves the shared _ticket untouched. It adds a comment action
        /// only when comment is non-empty, plus one attachment entry per item; attachments must not
        /// be null.
        /// </summary>
        public bool EditTicket(int id, string comment, IEnumerable<AttachmentData> attachments)
        {
            var contactTime = DateTime.Now;
            var ticket = new TicketData
            {
                Attachments = new List<ServiceReference.AttachmentData>(),
                Actions = new List<ActionData>(),
                CustomerNumber = _customerNumber,
                TicketId = id
            };

            if (!string.IsNullOrEmpty(comment))
            {
                ticket.Actions.Add(new ActionData()
                {
                    ActionText = comment,
                    CreateDate = contactTime
                });
            }

            foreach(var attachment in attachments)
            {
                ticket.Attachments.Add(new ServiceReference.AttachmentData()
                {
                    FileContent = attachment.FileData,
                    FileName = attachment.FileName
                });
            }

            try
            {
                _client.EditTicketItem(ticket);
            }
            catch (FaultException fex)
            {
                WebserviceLogger.Log(LogType.Error, fex.ToString());
                return false;
            }

            WebserviceLogger.Log(LogType.Info, "Ticket sucessfully modified");
            return true;
        }

        /// <summary>
        /// Sends the stored customer number with the hotline id, and returns false after logging a
        /// fault.
        /// </summary>
        public bool SolveTicket(int hotlineId)
        {
            try
            {
                _client.SolveTicket(hotlineId, _customerNumber);
            }
            catch(FaultException fex)
            {
                WebserviceLogger.Log(LogType.Error, fex.ToString());
                return false;
            }

            WebserviceLogger.Log(LogType.Info, "Ticket sucessfully solved");
            return true;
        }

        /// <summary>
        /// After a fault it returns the list as built so far instead of null, so callers cannot
        /// tell a fault from an empty result.
        /// </summary>
        public List<HistoryData> GetLastTicketsByCount(int customerNumber, int count, int status)
        {
            List<HistoryData> ticketList = new List<HistoryData>();

            try
            {
                foreach(var ticket in _client.GetLastTicketsByCount(customerNumber, count, status))
                {
                    // The service's ContactReason becomes Title, and Contact becomes ContactId.
                    ticketList.Add(new HistoryData() {
                        Id = ticket.TicketId,
                        Title = ticket.ContactReason,
                        ContactId = ticket.Contact,
                        CreateDate = ticket.ContactTime,
                        Programm = ticket.Program,
                        Status = ticket.Status
                    });
                }
            }
            catch (FaultException fex)
            {
                WebserviceLogger.Log(LogType.Error, fex.ToString());
                return ticketList;
            }

            WebserviceLogger.Log(LogType.Info, "Last Tickets successfully retrieved");
            return ticketList;
        }

        /// <summary>
        /// Copies only id, names, salutation, title and e-mail of each contact. It returns null
        /// after a fault, unlike GetLastTicketsByCount, which returns a list.
        /// </summary>
        public List<ContactData> GetContacts()
        {
            var data = new List<ContactData>();

            try
            {
                foreach (var contact in _client.GetContactsByCustomerNumber(_customerNumber))
                {
                    ContactData newContactData = new ContactData()
                    {
                        ContactId = contact.ContactId,
                        FirstName = contact.FirstName,
                        LastName = contact.LastName,
                        Salutation = contact.Salutation,
                        Title = contact.Title,
                        EMail = contact.EMail
                    };

                    data.Add(newContactData);
                }
            }
            catch (FaultException fex)
            {
                WebserviceLogger.Log(LogType.Error, fex.ToString());
                return null;
            }

            WebserviceLogger.Log(LogType.Info, "Contacts successfully retrieved");
            return data;
        }

        public LocalizationData GetContactReasons()
        {
            LocalizationData data = new LocalizationData();

            try
            {
                // The reasons are requested in the language given by LanguageShellID; a fault
                // returns an empty LocalizationData.
                int languageShellID = Environment.LanguageShellID;
                ServiceReference.LocalizationData serviceReferenceData = _client.GetContactReasons(languageShellID);
                data.Data = serviceReferenceData.Data;
                data.OtherId = serviceReferenceData.OtherId;
            }
            catch (FaultException fex)
            {
                WebserviceLogger.Log(LogType.Error, fex.ToString());
                return new LocalizationData();
            }
            return data;
        }

        /// <summary>
        /// A fault returns false, which looks the same as a customer that is not of the student
        /// type.
        /// </summary>
        public bool GetIsStudentType()
        {
            try
            {
                return _client.GetIsStudentType(_customerNumber);
            }
            catch(FaultException fex)
            {
                WebserviceLogger.Log(LogType.Error, fex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns the number fixed in the constructor, which every ticket and lookup here uses.
        /// </summary>
        public int GetCustomerNumber()
        {
            return _customerNumber;
        }
    }

}
