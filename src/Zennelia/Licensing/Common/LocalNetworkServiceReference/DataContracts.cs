/*
 * Defines the data contracts exchanged with the local network license service and the callback
 * that receives its state notifications. Each contract's Name and Namespace, not the class name,
 * determine how the type appears in messages. ExtensionData keeps received members this side does
 * not declare, so they are sent back unchanged. LocalLicenceBackendServiceCallback logs each
 * notification and passes it on through StateChanged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Zennelia.Licensing.Common.LocalNetworkServiceReference
{
    /// <summary>
    /// Antwort des lokalen Netzwerk-Lizenzservers auf eine Lizenzanfrage.
    /// </summary>
    [DataContract(Name = "Result", Namespace = "http://schemas.datacontract.org/2004/07/Zennelia.Licensing.LocalBackendService")]
    public class Result : IExtensibleDataObject
    {
        [DataMember]
        public LicenceCheckResult CheckResult { get; set; }

        [DataMember]
        public int AvailableLicencesForProgram { get; set; }

        [DataMember]
        public List<string> ReservedDongleAndSingleLicences { get; set; }

        [DataMember]
        public List<string> ReservedWeblicences { get; set; }

        /// <summary>
        /// DataContractSerializer fills this with unknown members of received data and writes them
        /// out again when the object is serialized.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Lizenzanfrage bzw. Freigabe eines Arbeitsplatzes.
    /// </summary>
    [DataContract(Name = "LicenceData", Namespace = "http://schemas.datacontract.org/2004/07/Zennelia.Licensing.LocalBackendService")]
    public class LicenceData : IExtensibleDataObject
    {
        [DataMember]
        public int PrgKey { get; set; }

        [DataMember]
        public string HashIdentifier { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public string ProgramName { get; set; }

        [DataMember]
        public List<int> LicenceOptions { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Eine Lizenzprüfung (bzw. je Programm zusammengefasst) in der Lizenzverwaltung.
    /// </summary>
    [DataContract(Name = "LicenceDataItem", Namespace = "http://schemas.datacontract.org/2004/07/Zennelia.Licensing.LocalBackendService")]
    public class LicenceDataItem : IExtensibleDataObject
    {
        [DataMember]
        public int PrgKey { get; set; }

        [DataMember]
        public string ProgramName { get; set; }

        [DataMember]
        public string MachineName { get; set; }

        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public DateTime CheckDate { get; set; }

        [DataMember]
        public LicenceState State { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Kunde der Lizenz des lokalen Netzwerk-Lizenzservers.
    /// </summary>
    [DataContract(Name = "CustomerData", Namespace = "http://schemas.datacontract.org/2004/07/Zennelia.Licensing.LocalBackendService")]
    public class CustomerData : IExtensibleDataObject
    {
        [DataMember]
        public int CustomerNumber { get; set; }

        [DataMember]
        public string Name { get; set; }

        public ExtensionDataObject ExtensionData { get; set; }
    }

    /// <summary>
    /// Nimmt die Zustandsmeldungen des lokalen Netzwerk-Lizenzservers entgegen.
    /// </summary>
    [CallbackBehaviorAttribute(UseSynchronizationContext = false)]
    public class LocalLicenceBackendServiceCallback : ILocalLicenceBackendServiceCallback
    {
        public event EventHandler<KeyValuePair<ServiceState, string>> StateChanged;

        /// <summary>
        /// Logs before raising the event, so every notification is recorded even without
        /// subscribers.
        /// </summary>
        public void ServiceStateChanged(ServiceState state, string message)
        {
            Logging.Log(LogType.Info, "Local licence service: " + state + " " + message);
            StateChanged?.Invoke(this, new KeyValuePair<ServiceState, string>(state, message));
        }
    }
}
