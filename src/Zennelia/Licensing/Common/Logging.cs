using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Zennelia.Licensing.Common
{
    /// <summary>
    /// Protokoll der Lizenzprüfung im Ordner %LocalAppData%\ZENNELIA_Software_GmbH\Zennelia.Licensing.
    /// </summary>
    internal static class Logging
    {
        private const string LoggerName = "Zennelia.Licensing";
        private static readonly Logger Logger = CreateLogger();

        internal static string LogFolder => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ZENNELIA_Software_GmbH", "Zennelia.Licensing");

        private static Logger CreateLogger()
        {
            var config = LogManager.Configuration ?? new LoggingConfiguration();
            var target = new FileTarget("licensing")
            {
                FileName = Path.Combine(LogFolder, "Licensing_${shortdate}.log"),
                Layout = "${longdate} ${level:uppercase=true} ${message}"
            };
            config.AddTarget(target);
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, target, LoggerName);
            LogManager.Configuration = config;
            return LogManager.GetLogger(LoggerName);
        }

        internal static void Log(LogType type, string message)
        {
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
