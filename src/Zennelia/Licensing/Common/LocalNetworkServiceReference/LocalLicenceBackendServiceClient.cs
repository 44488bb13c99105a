using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Zennelia.Licensing.Common.LocalNetworkServiceReference
{
    /// <summary>
    /// Duplex-Client des lokalen Netzwerk-Lizenzservers.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class LocalLicenceBackendServiceClient : DuplexClientBase<ILocalLicenceBackendService>, ILocalLicenceBackendService
    {
        public LocalLicenceBackendServiceClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) : base(callbackInstance, binding, remoteAddress)
        {
        }

        public bool CheckConnectivity() => Channel.CheckConnectivity();

        public Result LicenceAvailable(LicenceData data) => Channel.LicenceAvailable(data);

        public void ReleaseLicence(LicenceData data) => Channel.ReleaseLicence(data);

        public void ReleaseLicenceWithFCC(LicenceData data) => Channel.ReleaseLicenceWithFCC(data);

        public string GetLicenceXml() => Channel.GetLicenceXml();

        public List<LicenceDataItem> GetLicenceChecks() => Channel.GetLicenceChecks();

        public List<LicenceDataItem> GetGroupedLicenceChecks() => Channel.GetGroupedLicenceChecks();

        public CustomerData GetCustomerData() => Channel.GetCustomerData();

        public void SetTimedOutLicences() => Channel.SetTimedOutLicences();

        public void InitLocalBackendServiceAdminCallback() => Channel.InitLocalBackendServiceAdminCallback();

        public ServiceState GetServiceState() => Channel.GetServiceState();

        public string GetLicenceFile() => Channel.GetLicenceFile();

        public void DeserializeLocal() => Channel.DeserializeLocal();
    }
}
