/*
 * Two static facades, Default and Registration, write Info-level and higher messages to separate
 * files in the .logs folder of the Zennelia cache. Both get their logger from LogFiles.GetLogger,
 * which adds a file target and a rule to the shared NLog configuration under a lock.
 */
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace SelroVo.Logging
{
    /// <summary>
    /// Protokoll der Verwaltung: "protocol.log" im Ordner ".logs" des Zennelia-Cache.
    /// </summary>
    public static class Default
    {
        private static readonly Logger Log = LogFiles.GetLogger("Default", "protocol.log");

        public static void Info(string message) => Log.Info(message);

        public static void Warning(string message) => Log.Warn(message);

        public static void Error(string message) => Log.Error(message);

        /// <summary>
        /// A null exception logs a null message; otherwise the exception's full text, including its
        /// stack trace, is logged.
        /// </summary>
        public static void Error(Exception ex) => Log.Error(ex?.ToString());
    }

    /// <summary>
    /// Registrierungsprotokoll (regsvr32/regasm) im selben Ordner: "registration.log".
    /// </summary>
    public static class Registration
    {
        private static readonly Logger Log = LogFiles.GetLogger("Registration", "registration.log");

        public static void Info(string message) => Log.Info(message);
    }

    internal static class LogFiles
    {
        private static readonly object Lock = new object();

        /// <summary>
        /// Adds a file target for the logger to the process-wide NLog configuration, which other parts share.
        /// </summary>
        internal static Logger GetLogger(string name, string fileName)
        {
            lock (Lock)
            {
                var config = LogManager.Configuration ?? new LoggingConfiguration();
                // With KeepFileOpen false, the file is opened for each write rather than held
                // open.
                var target = new FileTarget("SelroVo" + name)
                {
                    FileName = Path.Combine(IO.Directories.GetZenneliaCachePath(), ".logs", fileName),
                    Layout = "${longdate} ${level:uppercase=true:padding=-5} ${message}",
                    KeepFileOpen = false
                };
                config.AddTarget(target);
                // The rule covers Info through Fatal, so lower levels never reach the file; its
                // logger name must match the one requested below.
                config.AddRule(LogLevel.Info, LogLevel.Fatal, target, "SelroVo." + name);
                // Assigning the configuration back makes NLog apply the new target and rule.
                LogManager.Configuration = config;
                return LogManager.GetLogger("SelroVo." + name);
            }
        }
    }
}
