using System.Runtime.Serialization;

namespace Zennelia.Licensing.Common.LocalNetworkServiceReference
{
    /// <summary>
    /// Represents the result of a licence check.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "LicenceCheckResult", Namespace = "http://schemas.datacontract.org/2004/07/Zennelia.Licensing.LocalBackendService")]
    public enum LicenceCheckResult
    {
        /// <summary>
        /// Licence is granted.
        /// </summary>
        [EnumMember]
        Available,

        /// <summary>
        /// Licence is not granted.
        /// </summary>
        [EnumMember]
        NotAvailable,

        /// <summary>
        /// No base licence available.
        /// </summary>
        [EnumMember]
        NoBaseLicenceLeft,

        /// <summary>
        /// Server is not reachable.
        /// </summary>
        [EnumMember]
        ServerNotReachable = 100,

        /// <summary>
        /// To many third-party/fast updates.
        /// </summary>
        [EnumMember]
        WorkplaceCountExceeded = 1000
    }

}
