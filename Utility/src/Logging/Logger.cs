using log4net;
using log4net.Config;
using log4net.Appender;
using log4net.Layout;
using System;
using System.Security.AccessControl;

namespace Utility.Logging {
    public static class Logger {

        #region Fields

        private static readonly string LOGNAME = "HardwareService";
        private static readonly ILog _Log = LogManager.GetLogger(LOGNAME);

        private static bool _LoggingConfigured = false;
        private static readonly object _LoggingLock = new object();

        #endregion

        /// <summary>
        /// Configures log4net with its basic console setup on the first log call. The flag is
        /// checked under a lock, so threads racing on the first call configure it once.
        /// </summary>
        private static void EnsureLogging() {
            lock(_LoggingLock) {
                if(_LoggingConfigured) { return; }

                BasicConfigurator.Configure();
                _LoggingConfigured = true;
            }
        }

        public static void Fatal(Object objectToLog) {

            EnsureLogging();
            _Log.Fatal(objectToLog);

        }

        public static void Error(Object objectToLog) {
            EnsureLogging();
            _Log.Error(objectToLog);
        }

        public static void Warn(Object objectToLog) {
            EnsureLogging();
            _Log.Warn(objectToLog);
        }

        public static void Info(Object objectToLog) {
            EnsureLogging();
            _Log.Info(objectToLog);
        }

        public static void Debug(Object objectToLog) {
            EnsureLogging();
            _Log.Debug(objectToLog);
        }

    }
}
