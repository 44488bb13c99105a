using System.Runtime.Serialization;

namespace Zennelia.Licensing.Common.LocalNetworkServiceReference
{
    /// <summary>
    /// Represents all possible states of the service.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "ServiceState", Namespace = "http://schemas.datacontract.org/2004/07/Zennelia.Licensing.LocalBackendService")]
    public enum ServiceState
    {
        /// <summary>
        /// The <see cref="LocalLicenceBackendService"/> is available.
        /// </summary>
        [EnumMember]
        Available,

        /// <summary>
        /// A (currently considered as) valid licence has been deleted.
        /// (Only for login via dynamic IP adress possible, else Status NotAvailable will be set while watchdog reset)
        /// </summary>
        [EnumMember]
        LicenceDeleted,

        /// <summary>
        /// No valid licence was found or licence location not reachable.
        /// </summary>
        [EnumMember]
        LicenceMissing,

        /// <summary>
        /// Client not allowed to use service.
        /// </summary>
        [EnumMember]
        NotAllowed = 5,

        /// <summary>
        /// The <see cref="LocalLicenceBackendService"/> is not available.
        /// </summary>
        [EnumMember]
        NotAvailable = 100
    }

}
