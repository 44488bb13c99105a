// Stand-in for the local-network licence service (ILocalLicenceBackendService, NetTcp duplex): reachable, refuses
// every licence and lists the checks it refused; it holds no licence file (state LicenceMissing).
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Zennelia.Licensing.Common.LocalNetworkServiceReference;

namespace Services
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LocalLicenceBackendService : ILocalLicenceBackendService
    {
        private readonly string _log;
        private readonly List<LicenceDataItem> _checks = new List<LicenceDataItem>();

        public LocalLicenceBackendService(string log)
        {
            _log = log;
        }

        public bool CheckConnectivity()
        {
            return true;
        }

        public Result LicenceAvailable(LicenceData data)
        {
            LicenceServices.Log(_log, $"local {data.MachineName} program {data.PrgKey}: NotAvailable");
            lock (_checks)
            {
                _checks.Add(new LicenceDataItem
                {
                    PrgKey = data.PrgKey,
                    ProgramName = data.ProgramName,
                    MachineName = data.MachineName,
                    Count = 1,
                    Date = DateTime.Now,
                    CheckDate = DateTime.Now,
                    State = LicenceState.Failed
                });
            }

            return new Result { CheckResult = LicenceCheckResult.NotAvailable, ReservedDongleAndSingleLicences = new List<string>(), ReservedWeblicences = new List<string>() };
        }

        public void ReleaseLicence(LicenceData data)
        {
        }

        public void ReleaseLicenceWithFCC(LicenceData data)
        {
        }

        public string GetLicenceXml()
        {
            throw new FaultException("No licence.");
        }

        public List<LicenceDataItem> GetLicenceChecks()
        {
            lock (_checks)
            {
                return _checks.ToList();
            }
        }

        public List<LicenceDataItem> GetGroupedLicenceChecks()
        {
            lock (_checks)
            {
                return _checks.GroupBy(c => c.PrgKey).Select(g => new LicenceDataItem
                {
                    PrgKey = g.Key,
                    ProgramName = g.First().ProgramName,
                    Count = g.Count(),
                    Date = g.Min(c => c.Date),
                    CheckDate = g.Max(c => c.CheckDate),
                    State = LicenceState.Failed
                }).ToList();
            }
        }

        public CustomerData GetCustomerData()
        {
            return new CustomerData();
        }

        public void SetTimedOutLicences()
        {
        }

        public void InitLocalBackendServiceAdminCallback()
        {
            // Reports the state before it answers, so that the report and the answer are never sent at the same time.
            try
            {
                OperationContext.Current.GetCallbackChannel<ILocalLicenceBackendServiceCallback>().ServiceStateChanged(ServiceState.LicenceMissing, "No licence.");
            }
            catch (Exception)
            {
            }
        }

        public ServiceState GetServiceState()
        {
            return ServiceState.LicenceMissing;
        }

        public string GetLicenceFile()
        {
            throw new FaultException("No licence.");
        }

        public void DeserializeLocal()
        {
        }
    }
}
