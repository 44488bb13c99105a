namespace Zennelia.Licensing.ServiceReference {
    using System.Runtime.Serialization;
    using System;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Result", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    [System.SerializableAttribute()]
    internal class Result : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int AvailableBaseLicencesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int AvailableLicencesForProgramField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Zennelia.Licensing.ServiceReference.LicenceCheckResult CheckResultField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<string> ReservedBaseLicencesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<string> ReservedDongleAndSingleLicencesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.Generic.List<string> ReservedWeblicencesField;
        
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
        internal int AvailableBaseLicences {
            get {
                return this.AvailableBaseLicencesField;
            }
            set {
                if ((this.AvailableBaseLicencesField.Equals(value) != true)) {
                    this.AvailableBaseLicencesField = value;
                    this.RaisePropertyChanged("AvailableBaseLicences");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal int AvailableLicencesForProgram {
            get {
                return this.AvailableLicencesForProgramField;
            }
            set {
                if ((this.AvailableLicencesForProgramField.Equals(value) != true)) {
                    this.AvailableLicencesForProgramField = value;
                    this.RaisePropertyChanged("AvailableLicencesForProgram");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal Zennelia.Licensing.ServiceReference.LicenceCheckResult CheckResult {
            get {
                return this.CheckResultField;
            }
            set {
                if ((this.CheckResultField.Equals(value) != true)) {
                    this.CheckResultField = value;
                    this.RaisePropertyChanged("CheckResult");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Collections.Generic.List<string> ReservedBaseLicences {
            get {
                return this.ReservedBaseLicencesField;
            }
            set {
                if ((object.ReferenceEquals(this.ReservedBaseLicencesField, value) != true)) {
                    this.ReservedBaseLicencesField = value;
                    this.RaisePropertyChanged("ReservedBaseLicences");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Collections.Generic.List<string> ReservedDongleAndSingleLicences {
            get {
                return this.ReservedDongleAndSingleLicencesField;
            }
            set {
                if ((object.ReferenceEquals(this.ReservedDongleAndSingleLicencesField, value) != true)) {
                    this.ReservedDongleAndSingleLicencesField = value;
                    this.RaisePropertyChanged("ReservedDongleAndSingleLicences");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        internal System.Collections.Generic.List<string> ReservedWeblicences {
            get {
                return this.ReservedWeblicencesField;
            }
            set {
                if ((object.ReferenceEquals(this.ReservedWeblicencesField, value) != true)) {
                    this.ReservedWeblicencesField = value;
                    this.RaisePropertyChanged("ReservedWeblicences");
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
