/*
 * Holds one process-wide log4net logger and caches whether each level is enabled, so callers test
 * a bool before building a message. The static constructor configures it from a log4net.config
 * under the local application data folder. The setters swap the logger or the configuration and
 * then refresh the cached flags.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;

namespace Orbit
{
    public static class Logger
    {
        internal static ILog log { get; private set; }
        internal static bool isDebugEnabled { get; private set; }
        internal static bool isErrorEnabled { get; private set; }
        internal static bool isFatalEnabled { get; private set; }
        internal static bool isInfoEnabled { get; private set; }
        internal static bool isWarnEnabled { get; private set; }

        static Logger()
        {
            UpdateLogger("Orbit", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Orbit\Orbit for Autodesk\log4net.config"));
        }

        public static void UpdateLogger(string loggerName, string configFile)
        {
            log = LogManager.GetLogger(loggerName);

            FileInfo fileInfo = new FileInfo(configFile);
            XmlConfigurator.Configure(fileInfo);
            UpdateEnableds();
        }

        public static void SetConfigFile(string configFile)
        {
            FileInfo fileInfo = new FileInfo(configFile);
            XmlConfigurator.Configure(fileInfo);
            UpdateEnableds();
        }

        public static void SetLoggerName(string loggerName)
        {
            log = LogManager.GetLogger(loggerName);
            UpdateEnableds();
        }

        /// <summary>
        /// Copies the level checks from the current logger. It must run after log or the
        /// configuration changes, because callers read only these cached flags and would otherwise
        /// see the previous logger's levels.
        /// </summary>
        private static void UpdateEnableds()
        {
            isDebugEnabled = log.IsDebugEnabled;
            isErrorEnabled = log.IsErrorEnabled;
            isFatalEnabled = log.IsFatalEnabled;
            isInfoEnabled = log.IsInfoEnabled;
            isWarnEnabled = log.IsWarnEnabled;
        }
    }
}
