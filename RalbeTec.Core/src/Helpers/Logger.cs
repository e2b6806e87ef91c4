/*
 * Static log4net front end that is set up lazily. The first LogInfo or LogError reaches Log, which
 * configures log4net once under a lock and caches the logger. Other threads wait on the lock
 * during setup and then get the cached logger. The configuring thread's own nested calls see
 * _configuring and get null instead. Configure uses an XML file when the path from
 * Utils.GetLogFile exists, and otherwise builds a size-based rolling file appender in code.
 */
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.IO;

namespace RalbeTec.Core.Helpers
{
    /// <summary>
    /// log4net, configured on first use from log.config in the install folder when that file
    /// exists, else a rolling file under the log folder. Utils logs while the paths are worked
    /// out, so calls made during configuration are dropped.
    /// </summary>
    public static class Logger
    {
        private static readonly object _sync = new object();
        private static ILog _log;
        private static bool _configuring;

        private static ILog Log
        {
            get
            {
                // Fast path without locking once the logger exists. The check is repeated inside
                // the lock because another thread may have finished setup in the meantime.
                if (_log != null)
                    return _log;
                lock (_sync)
                {
                    // The lock is re-entrant for the same thread, so a nested call made during
                    // Configure reaches this point, finds _configuring set, and returns the
                    // still-null _log.
                    if (_log == null && !_configuring)
                    {
                        _configuring = true;
                        try
                        {
                            Configure();
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // This runs even when Configure threw, so _log is always set and setup
                            // is attempted only once.
                            _log = LogManager.GetLogger(typeof(Logger));
                            _configuring = false;
                        }
                    }
                    return _log;
                }
            }
        }

        private static void Configure()
        {
            var repository = LogManager.GetRepository(typeof(Logger).Assembly);
            string configFile = Utils.GetLogFile();
            if (File.Exists(configFile))
            {
                XmlConfigurator.Configure(repository, new FileInfo(configFile));
                return;
            }
            // Each entry holds the timestamp, thread, level padded to five characters and message,
            // followed by any exception.
            var layout = new PatternLayout("%date [%thread] %-5level - %message%newline%exception");
            layout.ActivateOptions();
            // The file rolls by size: at 5 MB it is renamed and a new one started, keeping at most
            // five old files. MinimalLock holds the file only while writing, so other processes
            // can open it.
            var appender = new RollingFileAppender
            {
                File = Path.Combine(Utils.GetLogFolder(), "RalbeTec.log"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "5MB",
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(repository, appender);
        }

        public static void LogInfo(string message)
        {
            Log?.Info(message);
        }

        public static void LogError(string message, Exception ex)
        {
            Log?.Error(message, ex);
        }
    }
}
