using System;
using System.ServiceModel;

namespace Zennelia.Licensing.Common.LocalNetworkServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface ILocalLicenceBackendServiceCallback
    {
        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/ServiceStateChanged", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/ServiceStateChangedResponse")]
        void ServiceStateChanged(ServiceState state, string message);
    }
}
