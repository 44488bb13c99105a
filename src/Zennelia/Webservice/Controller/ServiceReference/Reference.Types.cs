namespace Zennelia.Webservice.Controller.ServiceReference {
    using System;
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GraphicsInfo", Namespace="http://schemas.datacontract.org/2004/07/ZenneliaWebservice")]
    public partial class GraphicsInfo : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ZenneliaId { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SoftwareMode { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Base64GraphisInfoString { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AvailableAdapters { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ClientMessageData", Namespace="http://schemas.datacontract.org/2004/07/ZenneliaWebservice")]
    public partial class ClientMessageData : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> CustomerNumber { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Title { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Important { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool SSV { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Link { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LinkDetailText { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ClientMessageFilter", Namespace="http://schemas.datacontract.org/2004/07/ZenneliaWebservice")]
    public partial class ClientMessageFilter : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CustomerNumber { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Englisch { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AttachmentData", Namespace="http://schemas.datacontract.org/2004/07/ZenneliaWebservice")]
    public partial class AttachmentData : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] FileContent { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BugReportAction", Namespace="http://schemas.datacontract.org/2004/07/ZenneliaWebservice")]
    public partial class BugReportAction : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Title { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionData", Namespace="http://schemas.datacontract.org/2004/07/ZenneliaWebservice")]
    public partial class ActionData : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ActionText { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreateDate { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TicketData", Namespace="http://schemas.datacontract.org/2004/07/ZenneliaWebservice")]
    public partial class TicketData : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int TicketId { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CustomerNumber { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> Contact { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Status { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Program { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ContactReason { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ContactTime { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Title { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LastName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Mail { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CompanyName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Phone { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<ActionData> Actions { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<AttachmentData> Attachments { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ContactData", Namespace="http://schemas.datacontract.org/2004/07/ZenneliaWebservice")]
    public partial class ContactData : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ContactId { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Salutation { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Title { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LastName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EMail { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Phone { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Street { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Postalcode { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string City { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int CountryId { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LocalizationData", Namespace="http://schemas.datacontract.org/2004/07/ZenneliaWebservice")]
    public partial class LocalizationData : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<int, string> Data { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int OtherId { get; set; }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SendBugReport", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class SendBugReportRequest {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SendBugReportResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class SendBugReportResponse {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SendTestBugReport", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class SendTestBugReportRequest {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SendTestBugReportResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    public partial class SendTestBugReportResponse {
    }
}
