using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;
using Zennelia.Webservice.Controller.Clients;
using Zennelia.Webservice.Controller.Helper;

namespace Zennelia.Webservice.Controller
{
    /// <summary>
    /// Entry point to the webservice: finds the service and hands out the client of a type
    /// </summary>
    public static class Client2Service
    {
        private const string LoggerName = "WebserviceLogger";
        private static readonly object LogLock = new object();

        /// <summary>
        /// Gets the client of the given type for the current customer
        /// </summary>
        /// <param name="type">The service to connect to</param>
        /// <returns>The client, or null if no service answers</returns>
        public static IClient GetClient(ClientServiceType type)
        {
            return new Clients.Common(CustomerData.GetCustomerNumber()).CheckConnectivity(type);
        }

        /// <summary>
        /// Writes the log of all webservice clients to TmpPath\Logs\Webservice.log, set up by the first client
        /// </summary>
        /// <param name="type">The service that logs</param>
        public static void SetNlogConfigPath(ClientServiceType type)
        {
            lock (LogLock)
            {
                var config = LogManager.Configuration ?? new LoggingConfiguration();
                if (config.FindTargetByName(LoggerName) != null)
                {
                    return;
                }

                var tmpPath = Environment.TmpPath;
                var target = new FileTarget(LoggerName)
                {
                    FileName = Path.Combine(string.IsNullOrEmpty(tmpPath) ? Path.GetTempPath() : tmpPath, "Logs", "Webservice.log")
                };
                config.AddTarget(target);
                config.AddRule(LogLevel.Debug, LogLevel.Fatal, target, LoggerName);
                LogManager.Configuration = config;
            }
        }
    }
}
