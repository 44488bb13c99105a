namespace Zennelia.Licensing.ServiceReference {
    using System.Runtime.Serialization;
    using System;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CustomerLicenceData", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    [System.SerializableAttribute()]
    internal class CustomerLicenceData : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int CustomerNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HashIdentifierField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int PrgKeyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string WindowsUserField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<int> LicenceOptionsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ComputerNameField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int CustomerNumber {
            get {
                return this.CustomerNumberField;
            }
            set {
                if ((this.CustomerNumberField.Equals(value) != true)) {
                    this.CustomerNumberField = value;
                    this.RaisePropertyChanged("CustomerNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string HashIdentifier {
            get {
                return this.HashIdentifierField;
            }
            set {
                if ((object.ReferenceEquals(this.HashIdentifierField, value) != true)) {
                    this.HashIdentifierField = value;
                    this.RaisePropertyChanged("HashIdentifier");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int PrgKey {
            get {
                return this.PrgKeyField;
            }
            set {
                if ((this.PrgKeyField.Equals(value) != true)) {
                    this.PrgKeyField = value;
                    this.RaisePropertyChanged("PrgKey");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal string WindowsUser {
            get {
                return this.WindowsUserField;
            }
            set {
                if ((object.ReferenceEquals(this.WindowsUserField, value) != true)) {
                    this.WindowsUserField = value;
                    this.RaisePropertyChanged("WindowsUser");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        internal System.Collections.Generic.List<int> LicenceOptions {
            get {
                return this.LicenceOptionsField;
            }
            set {
                if ((object.ReferenceEquals(this.LicenceOptionsField, value) != true)) {
                    this.LicenceOptionsField = value;
                    this.RaisePropertyChanged("LicenceOptions");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        internal string ComputerName {
            get {
                return this.ComputerNameField;
            }
            set {
                if ((object.ReferenceEquals(this.ComputerNameField, value) != true)) {
                    this.ComputerNameField = value;
                    this.RaisePropertyChanged("ComputerName");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
