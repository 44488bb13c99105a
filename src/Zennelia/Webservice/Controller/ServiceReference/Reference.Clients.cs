namespace Zennelia.Webservice.Controller.ServiceReference {
    using System;
    using System.Collections.Generic;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class CommonClient : System.ServiceModel.ClientBase<ICommon>, ICommon {
        
        public CommonClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public bool CheckConnectivity(int customerNumber) {
            return base.Channel.CheckConnectivity(customerNumber);
        }
        
        public void SetCustomerReleaseInformation(int customerNumber, string release, string zenneliaId) {
            base.Channel.SetCustomerReleaseInformation(customerNumber, release, zenneliaId);
        }
        
        public void SendCustomerInformation(int customerNumber, string release, string zenneliaId, string provider, string os, string antivirus) {
            base.Channel.SendCustomerInformation(customerNumber, release, zenneliaId, provider, os, antivirus);
        }
        
        public void SendGraphicsInfo(GraphicsInfo graphicsInfo) {
            base.Channel.SendGraphicsInfo(graphicsInfo);
        }
        
        public string GetReleaseInfo(int customerNUmber) {
            return base.Channel.GetReleaseInfo(customerNUmber);
        }
        
        public bool RequestLicence(int customerNUmber, int postalcode) {
            return base.Channel.RequestLicence(customerNUmber, postalcode);
        }
        
        public System.Nullable<int> MayRequestSEMALicence(string semaCustomerNumber, string postalcode) {
            return base.Channel.MayRequestSEMALicence(semaCustomerNumber, postalcode);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ClientMessageClient : System.ServiceModel.ClientBase<IClientMessage>, IClientMessage {
        
        public ClientMessageClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public List<ClientMessageData> GetClientMessages() {
            return base.Channel.GetClientMessages();
        }
        
        public List<ClientMessageData> GetClientMessagesFiltered(ClientMessageFilter filter) {
            return base.Channel.GetClientMessagesFiltered(filter);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class BugReportClient : System.ServiceModel.ClientBase<IBugReport>, IBugReport {
        
        public BugReportClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SendBugreport(int prgKey, string programName, string exceptionMessage, int customerNumber, string programVersion, string releaseVersion, AttachmentData attachment, List<BugReportAction> bugReportActions) {
            base.Channel.SendBugreport(prgKey, programName, exceptionMessage, customerNumber, programVersion, releaseVersion, attachment, bugReportActions);
        }
        
        public void SendTestBugreport(int prgKey, string programName, string exceptionMessage, int customerNumber, string programVersion, string releaseVersion, AttachmentData attachment, List<BugReportAction> bugReportActions, int employee) {
            base.Channel.SendTestBugreport(prgKey, programName, exceptionMessage, customerNumber, programVersion, releaseVersion, attachment, bugReportActions, employee);
        }
        
        public SendBugReportResponse SendBugReport1(SendBugReportRequest request) {
            return base.Channel.SendBugReport1(request);
        }
        
        public SendTestBugReportResponse SendTestBugReport1(SendTestBugReportRequest request) {
            return base.Channel.SendTestBugReport1(request);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class TicketReportClient : System.ServiceModel.ClientBase<ITicketReport>, ITicketReport {
        
        public TicketReportClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void AddTicketItem(TicketData ticket) {
            base.Channel.AddTicketItem(ticket);
        }
        
        public void AddTestingTicketItem(TicketData ticket, int employee) {
            base.Channel.AddTestingTicketItem(ticket, employee);
        }
        
        public void EditTicketItem(TicketData ticket) {
            base.Channel.EditTicketItem(ticket);
        }
        
        public void SolveTicket(int hotlineId, int customerNumber) {
            base.Channel.SolveTicket(hotlineId, customerNumber);
        }
        
        public KeyValuePair<ContactData, System.Nullable<bool>> GetEditContactData(int contactNumber) {
            return base.Channel.GetEditContactData(contactNumber);
        }
        
        public int AddContactData(int customerNumber, ContactData contactData) {
            return base.Channel.AddContactData(customerNumber, contactData);
        }
        
        public void EditContactData(int customerNumber, ContactData contactData) {
            base.Channel.EditContactData(customerNumber, contactData);
        }
        
        public List<TicketData> GetLastTicketsByCount(int customerNumber, int count, int status) {
            return base.Channel.GetLastTicketsByCount(customerNumber, count, status);
        }
        
        public List<TicketData> GetLastTicketsByDateSpan(int customerNumber, System.DateTime from, System.DateTime to) {
            return base.Channel.GetLastTicketsByDateSpan(customerNumber, from, to);
        }
        
        public List<ContactData> GetContactsByCustomerNumber(int custNbr) {
            return base.Channel.GetContactsByCustomerNumber(custNbr);
        }
        
        public LocalizationData GetContactReasons(int lcid) {
            return base.Channel.GetContactReasons(lcid);
        }
        
        public bool GetIsStudentType(int custNbr) {
            return base.Channel.GetIsStudentType(custNbr);
        }
        
        public void AddReportItem(TicketData ticket) {
            base.Channel.AddReportItem(ticket);
        }
    }
}
