/*
 * Writes a message to one shared NLog logger named "WebserviceLogger", turning each of four
 * LogType values into the matching NLog level.
 */
using System.Diagnostics;
using NLog;

namespace Zennelia.Webservice.Controller.Helper
{
    /// <summary>
    /// Logger for the webservice
    /// </summary>
    /// <seealso cref="NLog.Logger" />
    public class WebserviceLogger : Logger
    {
        #region private properties

        /// <summary>
        /// Every Log call goes through this one static logger, and NLog configuration rules pick
        /// its targets by the name "WebserviceLogger".
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger("WebserviceLogger");

        #endregion private properties

        /// <summary>
        /// Adds a log entry
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        public static void Log(LogType type, string message)
        {
            // A LogType outside these four cases matches nothing here, so its message is not
            // logged.
            switch (type)
            {
                case LogType.Info:
                    Logger.Log(LogLevel.Info, message);
                    break;
                case LogType.Debug:
                    Logger.Log(LogLevel.Debug, message);
                    break;
                case LogType.Warn:
                    Logger.Log(LogLevel.Warn, message);
                    break;
                case LogType.Error:
                    Logger.Log(LogLevel.Error, message);
                    break;
            }
        }
    }
}
