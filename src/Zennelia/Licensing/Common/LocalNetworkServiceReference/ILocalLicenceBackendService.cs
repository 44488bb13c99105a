using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Zennelia.Licensing.Common.LocalNetworkServiceReference
{
    /// <summary>
    /// Schnittstelle des LicenceBackendService.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "LocalNetworkServiceReference.ILocalLicenceBackendService", CallbackContract = typeof(ILocalLicenceBackendServiceCallback))]
    public interface ILocalLicenceBackendService
    {
        // Client & OnlineService
        // ======================

        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/CheckConnectivity", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/CheckConnectivityResponse")]
        bool CheckConnectivity();
        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/LicenceAvailable", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/LicenceAvailableResponse")]
        Result LicenceAvailable(LicenceData data);
        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/ReleaseLicence", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/ReleaseLicenceResponse")]
        void ReleaseLicence(LicenceData data);
        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/ReleaseLicenceWithFCC", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/ReleaseLicenceWithFCCResponse")]
        void ReleaseLicenceWithFCC(LicenceData data);

        // Client
        // ============

        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/GetLicenceXml", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/GetLicenceXmlResponse")]
        string GetLicenceXml();

        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/GetLicenceChecks", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/GetLicenceChecksResponse")]
        List<LicenceDataItem> GetLicenceChecks();

        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/GetGroupedLicenceChecks", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/GetGroupedLicenceChecksResponse")]
        List<LicenceDataItem> GetGroupedLicenceChecks();

        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/GetCustomerData", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/GetCustomerDataResponse")]
        CustomerData GetCustomerData();

        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/SetTimedOutLicences", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/SetTimedOutLicencesResponse")]
        void SetTimedOutLicences();

        // AdminOnlineService specific functions
        // ================================

        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/InitLocalBackendServiceAdminCallback", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/InitLocalBackendServiceAdminCallbackResponse")]
        void InitLocalBackendServiceAdminCallback();
        
        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/GetServiceState", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/GetServiceStateResponse")]
        ServiceState GetServiceState();

        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/GetLicenceFile", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/GetLicenceFileResponse")]
        string GetLicenceFile();

        [OperationContract(Action = "http://tempuri.org/ILocalLicenceBackendService/DeserializeLocal", ReplyAction = "http://tempuri.org/ILocalLicenceBackendService/DeserializeLocalResponse")]
        void DeserializeLocal();
    }
}
