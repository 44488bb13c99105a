namespace Zennelia.Webservice.Controller.ServiceReference {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.ICommon")]
    public interface ICommon {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommon/CheckConnectivity", ReplyAction="http://tempuri.org/ICommon/CheckConnectivityResponse")]
        bool CheckConnectivity(int customerNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommon/SetCustomerReleaseInformation", ReplyAction="http://tempuri.org/ICommon/SetCustomerReleaseInformationResponse")]
        void SetCustomerReleaseInformation(int customerNumber, string release, string zenneliaId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommon/SendCustomerInformation", ReplyAction="http://tempuri.org/ICommon/SendCustomerInformationResponse")]
        void SendCustomerInformation(int customerNumber, string release, string zenneliaId, string provider, string os, string antivirus);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommon/SendGraphicsInfo", ReplyAction="http://tempuri.org/ICommon/SendGraphicsInfoResponse")]
        void SendGraphicsInfo(GraphicsInfo graphicsInfo);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommon/GetReleaseInfo", ReplyAction="http://tempuri.org/ICommon/GetReleaseInfoResponse")]
        string GetReleaseInfo(int customerNUmber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommon/RequestLicence", ReplyAction="http://tempuri.org/ICommon/RequestLicenceResponse")]
        bool RequestLicence(int customerNUmber, int postalcode);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommon/MayRequestSEMALicence", ReplyAction="http://tempuri.org/ICommon/MayRequestSEMALicenceResponse")]
        System.Nullable<int> MayRequestSEMALicence(string semaCustomerNumber, string postalcode);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.IClientMessage")]
    public interface IClientMessage {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientMessage/GetClientMessages", ReplyAction="http://tempuri.org/IClientMessage/GetClientMessagesResponse")]
        System.Collections.Generic.List<ClientMessageData> GetClientMessages();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientMessage/GetClientMessagesFiltered", ReplyAction="http://tempuri.org/IClientMessage/GetClientMessagesFilteredResponse")]
        System.Collections.Generic.List<ClientMessageData> GetClientMessagesFiltered(ClientMessageFilter filter);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.IBugReport")]
    public interface IBugReport {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBugReport/SendBugreport", ReplyAction="http://tempuri.org/IBugReport/SendBugreportResponse")]
        void SendBugreport(int prgKey, string programName, string exceptionMessage, int customerNumber, string programVersion, string releaseVersion, AttachmentData attachment, System.Collections.Generic.List<BugReportAction> bugReportActions);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBugReport/SendTestBugreport", ReplyAction="http://tempuri.org/IBugReport/SendTestBugreportResponse")]
        void SendTestBugreport(int prgKey, string programName, string exceptionMessage, int customerNumber, string programVersion, string releaseVersion, AttachmentData attachment, System.Collections.Generic.List<BugReportAction> bugReportActions, int employee);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBugReport/SendBugReport", ReplyAction="http://tempuri.org/IBugReport/SendBugReportResponse")]
        SendBugReportResponse SendBugReport1(SendBugReportRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IBugReport/SendTestBugReport", ReplyAction="http://tempuri.org/IBugReport/SendTestBugReportResponse")]
        SendTestBugReportResponse SendTestBugReport1(SendTestBugReportRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.ITicketReport")]
    public interface ITicketReport {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/AddTicketItem", ReplyAction="http://tempuri.org/ITicketReport/AddTicketItemResponse")]
        void AddTicketItem(TicketData ticket);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/AddTestingTicketItem", ReplyAction="http://tempuri.org/ITicketReport/AddTestingTicketItemResponse")]
        void AddTestingTicketItem(TicketData ticket, int employee);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/EditTicketItem", ReplyAction="http://tempuri.org/ITicketReport/EditTicketItemResponse")]
        void EditTicketItem(TicketData ticket);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/SolveTicket", ReplyAction="http://tempuri.org/ITicketReport/SolveTicketResponse")]
        void SolveTicket(int hotlineId, int customerNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/GetEditContactData", ReplyAction="http://tempuri.org/ITicketReport/GetEditContactDataResponse")]
        System.Collections.Generic.KeyValuePair<ContactData, System.Nullable<bool>> GetEditContactData(int contactNumber);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/AddContactData", ReplyAction="http://tempuri.org/ITicketReport/AddContactDataResponse")]
        int AddContactData(int customerNumber, ContactData contactData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/EditContactData", ReplyAction="http://tempuri.org/ITicketReport/EditContactDataResponse")]
        void EditContactData(int customerNumber, ContactData contactData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/GetLastTicketsByCount", ReplyAction="http://tempuri.org/ITicketReport/GetLastTicketsByCountResponse")]
        System.Collections.Generic.List<TicketData> GetLastTicketsByCount(int customerNumber, int count, int status);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/GetLastTicketsByDateSpan", ReplyAction="http://tempuri.org/ITicketReport/GetLastTicketsByDateSpanResponse")]
        System.Collections.Generic.List<TicketData> GetLastTicketsByDateSpan(int customerNumber, System.DateTime from, System.DateTime to);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/GetContactsByCustomerNumber", ReplyAction="http://tempuri.org/ITicketReport/GetContactsByCustomerNumberResponse")]
        System.Collections.Generic.List<ContactData> GetContactsByCustomerNumber(int custNbr);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/GetContactReasons", ReplyAction="http://tempuri.org/ITicketReport/GetContactReasonsResponse")]
        LocalizationData GetContactReasons(int lcid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/GetIsStudentType", ReplyAction="http://tempuri.org/ITicketReport/GetIsStudentTypeResponse")]
        bool GetIsStudentType(int custNbr);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITicketReport/AddReportItem", ReplyAction="http://tempuri.org/ITicketReport/AddReportItemResponse")]
        void AddReportItem(TicketData ticket);
    }
}
