/*
 * A WCF client over ILicenceBackendService in which each operation passes its arguments unchanged
 * to ClientBase.Channel and returns the server's reply. LicenseServiceImpl gets an instance
 * through Connection.GetClient and calls the check, release and setting operations. The data
 * contract classes below declare no data members, so everything received for them is stored in
 * ExtensionData.
 */
namespace Zennelia.Licensing.ServiceReference {
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Client des Lizenz-Backend-Dienstes mit den Operationen, die die Lizenzprüfung aufruft.
    /// </summary>
    internal class LicenceBackendServiceClient : ClientBase<ILicenceBackendService> {

        /// <summary>
        /// The binding and endpoint both come from the caller, so this constructor does not choose
        /// the transport or the address.
        /// </summary>
        public LicenceBackendServiceClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        public bool CheckConnectivity(int customerNumber) {
            return base.Channel.CheckConnectivity(customerNumber);
        }

        public Result CheckLicenceAvailableWithFcc(CustomerLicenceData data) {
            return base.Channel.CheckLicenceAvailableWithFcc(data);
        }

        /// <summary>
        /// Sends the whole list in one call. The returned dictionary is passed back unchanged, and
        /// LicenseServiceImpl maps its values afterwards.
        /// </summary>
        public Dictionary<int, Result> CheckLicencesAvailable(List<CustomerLicenceData> data) {
            return base.Channel.CheckLicencesAvailable(data);
        }

        public void ReleaseWebLicence(CustomerLicenceData data) {
            base.Channel.ReleaseWebLicence(data);
        }

        /// <summary>
        /// The lowercase "with" matches the Channel member being called.
        /// LicenseServiceImpl.ReleaseWebLicenceWithFcc relies on this spelling, so a rename has to
        /// change both places.
        /// </summary>
        public void ReleaseWebLicencewithFcc(CustomerLicenceData data) {
            base.Channel.ReleaseWebLicencewithFcc(data);
        }

        /// <summary>
        /// The key list is forwarded as is. An empty list is sent to the server without a check
        /// here.
        /// </summary>
        public void ReleaseMultiple(CustomerLicenceData data, List<int> prgKeys) {
            base.Channel.ReleaseMultiple(data, prgKeys);
        }

        public bool GetAutoRegister(int customerNumber) {
            return base.Channel.GetAutoRegister(customerNumber);
        }

        public bool GetUseMachineNameInsteadWindowsUser(int customerNumber) {
            return base.Channel.GetUseMachineNameInsteadWindowsUser(customerNumber);
        }

        public bool GetUseMachineAndUserNameInsteadWindowsUser(int customerNumber) {
            return base.Channel.GetUseMachineAndUserNameInsteadWindowsUser(customerNumber);
        }
    }

    /// <summary>
    /// Datenverträge, die nur in Operationen vorkommen, die die Lizenzprüfung nicht aufruft.
    /// </summary>
    [DataContract(Name="ProgramsData", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    internal class ProgramsData : IExtensibleDataObject {
        /// <summary>
        /// With no declared data members, DataContractSerializer puts every received member here
        /// and writes it back on serialization, so the content survives a round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="LicenceCheckData", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    internal class LicenceCheckData : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="LicenceData", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    internal class LicenceData : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="UserRelationData", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    internal class UserRelationData : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="LicenceBackupData", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    internal class LicenceBackupData : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name="PasswordData", Namespace="http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    internal class PasswordData : IExtensibleDataObject {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
