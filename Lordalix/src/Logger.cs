/*
 * Routes a sensor's log messages through log4net, either into a per-sensor file under the probe's
 * temp directory or into an appender that writes nothing. The constructor looks up that directory
 * in the registry, then has LoggerClass reconfigure the shared root repository, so the most
 * recently built Logger decides where every instance's messages go. The write methods just pass
 * text to one static log4net logger.
 */
using Microsoft.Win32;
using System;
using System.IO;
using log4net;

namespace Lordalix.Logging
{
    public enum LogLevel : int
    {
        INFO = 0,

        DEBUG = 1,

        WARN = 2,

        ERROR = 3,

        FATAL = 4
    }

    public class Logger
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(LoggerClass));

        /// <summary>
        /// ERROR, and any value outside the enum, falls through to the default branch and maps to
        /// Error.
        /// </summary>
        private log4net.Core.Level MapLogLevel(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.DEBUG:
                    return log4net.Core.Level.Debug;

                case LogLevel.INFO:
                    return log4net.Core.Level.Info;

                case LogLevel.WARN:
                    return log4net.Core.Level.Warn;

                case LogLevel.FATAL:
                    return log4net.Core.Level.Fatal;

                default:
                    return log4net.Core.Level.Error;
            }
        }

        /// <summary>
        /// Returns null when the Probe key, its Temppath value or the Logs\sensors subfolder is
        /// missing, which makes the constructor pick the discarding appender.
        /// </summary>
        private static DirectoryInfo DiscoverProbeSensorLogDir()
        {
            string tempPath;
            using (RegistryKey probeKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Lordalix\\PRTG Network Monitor\\Probe"))
            {
                tempPath = (string)probeKey?.GetValue("Temppath");
            }
            if (tempPath == null)
            {
                return null;
            }
            DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(tempPath, "Logs\\sensors"));
            if (!directoryInfo.Exists)
            {
                return null;
            }
            return directoryInfo;
        }

        public Logger(int sensorId, LogLevel level)
        {
            // An id of 0 also discards output; when a file is used, the directory lookup runs a
            // second time below.
            if (sensorId == 0 || DiscoverProbeSensorLogDir() == null)
            {
                LoggerClass.ConfigureNullAppender();
            }
            else
            {
                // For id 42 and a Temppath of T, messages go to T\Logs\sensors\Result of Sensor
                // 42.log, filtered at the mapped level.
                LoggerClass.ConfigureFileAppender(Path.Combine(DiscoverProbeSensorLogDir().FullName, "Result of Sensor ") + sensorId + ".log", MapLogLevel(level));
            }
        }

        /// <summary>
        /// A null or empty id becomes 0, while other non-numeric text makes int.Parse throw; true
        /// selects the DEBUG threshold, false selects ERROR.
        /// </summary>
        public Logger(string sensorId, bool loglevel) : this((string.IsNullOrEmpty(sensorId)) ? 0 : int.Parse(sensorId), loglevel ? LogLevel.DEBUG : LogLevel.ERROR)
        {
        }
        public void Release()
        {
        }

        public void Info(string text)
        {
            _log?.Info(text);
        }

        public void Debug(string text)
        {
            _log?.Debug(text);
        }

        public void Warn(string text)
        {
            _log?.Warn(text);
        }

        public void Error(string text)
        {
            _log?.Error(text);
        }

        public void Error(string text, Exception e)
        {
            _log?.Error(text, e);
        }

        public void Fatal(string text)
        {
            _log?.Fatal(text);
        }

        public void Fatal(string text, Exception e)
        {
            _log?.Fatal(text, e);
        }

    }
}
