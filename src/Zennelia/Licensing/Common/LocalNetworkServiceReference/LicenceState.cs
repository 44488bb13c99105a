using System.Runtime.Serialization;

namespace Zennelia.Licensing.Common.LocalNetworkServiceReference
{
    /// <summary>
    /// Represents the state of a licence.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "LicenceState", Namespace = "http://schemas.datacontract.org/2004/07/Zennelia.Licensing.LocalBackendService")]
    public enum LicenceState
    {
        [EnumMember]
        Sucessful = 0,

        [EnumMember]
        Failed = 1,

        [EnumMember]
        Inactive = 2
    }
}
