// Stand-in for the licence backend (ILicenceBackendService, BasicHttpBinding over https): reachable, refuses every
// licence. Only the operations the licensing code calls are served; any other one answers with a fault.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Services
{
    [ServiceContract(Name = "ILicenceBackendService", Namespace = "http://tempuri.org/")]
    public interface ILicenceBackendService
    {
        [OperationContract]
        bool CheckConnectivity(int customerNumber);

        [OperationContract]
        LicenceResult CheckLicenceAvailableWithFcc(CustomerLicenceData data);

        [OperationContract]
        Dictionary<int, LicenceResult> CheckLicencesAvailable(List<CustomerLicenceData> data);

        [OperationContract]
        void ReleaseWebLicence(CustomerLicenceData data);

        [OperationContract]
        void ReleaseWebLicencewithFcc(CustomerLicenceData data);

        [OperationContract]
        void ReleaseMultiple(CustomerLicenceData data, List<int> prgKeys);

        [OperationContract]
        bool GetAutoRegister(int customerNumber);

        [OperationContract]
        bool GetUseMachineNameInsteadWindowsUser(int customerNumber);

        [OperationContract]
        bool GetUseMachineAndUserNameInsteadWindowsUser(int customerNumber);
    }

    [DataContract(Name = "LicenceCheckResult", Namespace = "http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    public enum BackendCheckResult
    {
        [EnumMember]
        NotAvailable = 1
    }

    [DataContract(Name = "CustomerLicenceData", Namespace = "http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    public class CustomerLicenceData
    {
        [DataMember]
        public int CustomerNumber { get; set; }

        [DataMember]
        public int PrgKey { get; set; }
    }

    [DataContract(Name = "Result", Namespace = "http://schemas.datacontract.org/2004/07/Zennelia.Licensing.BackendService")]
    public class LicenceResult
    {
        [DataMember]
        public int AvailableLicencesForProgram { get; set; }

        [DataMember]
        public BackendCheckResult CheckResult { get; set; }

        [DataMember]
        public List<string> ReservedDongleAndSingleLicences { get; set; } = new List<string>();

        [DataMember]
        public List<string> ReservedWeblicences { get; set; } = new List<string>();
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LicenceBackendService : ILicenceBackendService
    {
        private readonly string _log;

        public LicenceBackendService(string log)
        {
            _log = log;
        }

        public bool CheckConnectivity(int customerNumber)
        {
            return true;
        }

        public LicenceResult CheckLicenceAvailableWithFcc(CustomerLicenceData data)
        {
            return Refuse(data);
        }

        public Dictionary<int, LicenceResult> CheckLicencesAvailable(List<CustomerLicenceData> data)
        {
            return data.GroupBy(c => c.PrgKey).ToDictionary(c => c.Key, c => Refuse(c.First()));
        }

        public void ReleaseWebLicence(CustomerLicenceData data)
        {
            LicenceServices.Log(_log, $"backend release customer {data.CustomerNumber} program {data.PrgKey}");
        }

        public void ReleaseWebLicencewithFcc(CustomerLicenceData data)
        {
            ReleaseWebLicence(data);
        }

        public void ReleaseMultiple(CustomerLicenceData data, List<int> prgKeys)
        {
            prgKeys.ForEach(c => ReleaseWebLicence(new CustomerLicenceData { CustomerNumber = data.CustomerNumber, PrgKey = c }));
        }

        public bool GetAutoRegister(int customerNumber)
        {
            return false;
        }

        public bool GetUseMachineNameInsteadWindowsUser(int customerNumber)
        {
            return false;
        }

        public bool GetUseMachineAndUserNameInsteadWindowsUser(int customerNumber)
        {
            return false;
        }

        private LicenceResult Refuse(CustomerLicenceData data)
        {
            LicenceServices.Log(_log, $"backend customer {data.CustomerNumber} program {data.PrgKey}: NotAvailable");

            return new LicenceResult { CheckResult = BackendCheckResult.NotAvailable };
        }
    }
}
