using Dicom.Log;
using System;
using System.Collections.Generic;

namespace DicomUtils {

    /// <summary>
    /// Caches the log messages of a proxied Logger so statistics can be generated after a log run.
    /// </summary>
    public class ProxyLogger : global::Dicom.Log.Logger {

        /// <summary>
        /// The logger we proxy
        /// </summary>
        private readonly global::Dicom.Log.Logger _proxiedLogger;

        // A prefix that allows differentiating between multiple sources in the logs
        private readonly string _logPrefix;

        /// <summary>
        /// The log entries being cached
        /// </summary>
        private readonly List<LogEntry> _logStorage = new List<LogEntry>();

        public List<LogEntry> LogStorage { get { return _logStorage; } }

        public ProxyLogger(global::Dicom.Log.Logger proxiedLogger, string logPrefix = "") {
            _proxiedLogger = proxiedLogger;
            _logPrefix = logPrefix;
        }

        public override void Log(LogLevel level, string msg, params object[] args) {
            DateTime timestamp = DateTime.Now;
            LogEntry entry = new LogEntry(timestamp, level, msg, args);
            // Cached before the prefix is added, so stored messages carry no connection prefix.
            LogStorage.Add(entry);
            msg = _logPrefix + ": " + msg;
            // Arguments pass through unchanged; the prefix is prepended only to the template text.
            _proxiedLogger.Log(level, msg, args);
        }

    }
}
