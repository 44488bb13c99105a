/*
 * Wraps a generated bug report service client bound to one customer number. The constructor builds
 * the endpoint from the given address plus a fixed suffix. SendBugReport converts local attachment
 * and action data into service types, gathers version details, and sends either a normal or a test
 * report depending on whether a registry number is present. Failures are logged and reported as
 * false rather than thrown. Dispose closes the client once.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Zennelia.Common;
using Zennelia.Webservice.Controller.Helper;
using Registry = Zennelia.Webservice.Controller.Helper.Registry;

namespace Zennelia.Webservice.Controller.Clients
{
    public class BugReport : IClient, IDisposable
    {
        private readonly ServiceReference.BugReportClient _client;
        private readonly int _customerNumber;
        private const string EndpointSuffix = "/bugReport";

        /// <summary>
        /// class that bandles webservice calls to the bug report service
        /// </summary>
        /// <param name="customerNumber"></param>
        /// <param name="binding"></param>
        /// <param name="address"></param>
        public BugReport(int customerNumber, BasicHttpBinding binding, string address)
        {
            _client = new ServiceReference.BugReportClient(binding, new EndpointAddress(address + EndpointSuffix));
            _customerNumber = customerNumber;
            // Runs on every construction and points the logging configuration at the bug report
            // service type.
            Client2Service.SetNlogConfigPath(ClientServiceType.BugReport);
        }

        /// <summary>
        /// Sends the given bug report
        /// </summary>
        /// <param name="prgKey"></param>
        /// <param name="exceptionMessage"></param>
        /// <param name="attachment">The attachment for the bug report</param>
        /// <param name="bugReportActions">The list of actions performed before the bug ocurred</param>
        /// <returns></returns>
        public bool SendBugReport(int prgKey, string exceptionMessage, AttachmentData attachment, List<BugReportActionData> bugReportActions)
        {
            try
            {
                // Stays empty when prgKey is not in the program list, so the report is still sent,
                // just without a program version.
                string programVersion = "";
                // Joins the release version and its date with one space, so version "2.1" gives
                // "2.1 " followed by the date text.
                string releaseVersion = CustomerData.GetReleaseVersion() + " " + CustomerData.GetReleaseVersionDate();

                if (ProgramList.Instance.Programms.TryGetValue(prgKey, out var program))
                {
                    programVersion = program.Version;
                }

                // Stays null when there is no attachment, and null is then passed through to the
                // service.
                ServiceReference.AttachmentData attData = null;

                if (attachment != null)
                {
                    attData = new ServiceReference.AttachmentData
                    {
                        FileName = attachment.FileName,
                        FileContent = attachment.FileData
                    };
                }

                var hova = Registry.ReadHovaNumberFromRegistry();
                List<ServiceReference.BugReportAction> actions = new List<ServiceReference.BugReportAction>();

                // A null bugReportActions list throws here and is caught below, so the method
                // returns false and nothing is sent.
                foreach (var action in bugReportActions)
                {
                    actions.Add(new ServiceReference.BugReportAction
                    {
                        Title = action.Title,
                        Message = action.Message
                    });
                }

                // With no registry number the normal operation is used; otherwise the test
                // operation is called and also carries that number.
                if (!hova.HasValue)
                {
                    _client.SendBugreport(prgKey, CustomerData.GetProgramNameByProgramkey(prgKey), exceptionMessage,
                        _customerNumber, programVersion, releaseVersion, attData, actions);
                }
                else
                {
                    _client.SendTestBugreport(prgKey, CustomerData.GetProgramNameByProgramkey(prgKey), exceptionMessage,
                        _customerNumber, programVersion, releaseVersion, attData, actions, hova.Value);
                }

                // Runs only after the report call has returned, so if this throws, the report has
                // already been sent yet the method still returns false.
                new Common().SendGraphicsInfo();

                WebserviceLogger.Log(LogType.Info, "Bugreport successfully sent");
            }
            catch (FaultException e)
            {
                // All three handlers log the full exception text and return false, so callers only
                // learn success or failure.
                WebserviceLogger.Log(LogType.Error, e.ToString());
                return false;
            }
            catch (EndpointNotFoundException e)
            {
                WebserviceLogger.Log(LogType.Error, e.ToString());
                return false;
            }
            catch (Exception e)
            {
                WebserviceLogger.Log(LogType.Error, e.ToString());
                return false;
            }

            // Reached only when both the report call and the graphics info call completed.
            return true;
        }

        /// <summary>
        /// Simple getter for the customerNumber
        /// </summary>
        /// <returns>The current customerNumber customerNumber</returns>
        public int GetCustomerNumber()
        {
            return _customerNumber;
        }

        /// <summary>
        /// _disposed makes repeated calls do nothing. The client is closed only when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                    _client.Close();

                _disposed = true;
            }
        }

        private bool _disposed = false;

        /// <summary>
        /// Closes any opened webservice connections
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
