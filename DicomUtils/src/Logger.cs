/*
 * Adapts DICOM library logging: LogEntry holds one captured call, Logger forwards each call by
 * level to a Lordalix.Logging.Logger after turning named placeholders into positional ones, and
 * LogManager hands the same logger instance back for every requested name.
 */
using System;
using Dicom.Log;

namespace DicomUtils {

    public struct LogEntry {

        public readonly DateTime Timestamp;
        public readonly LogLevel Level;
        public readonly string Message;
        public readonly object[] Arguments;

        public LogEntry(DateTime timestamp, LogLevel level, string message, object[] arguments) {
            Timestamp = timestamp;
            Level = level;
            Message = message;
            Arguments = arguments;
        }
    }

    public class Logger : global::Dicom.Log.Logger {
        private readonly Lordalix.Logging.Logger _logger;

        public Logger(string sensorId, bool loglevel) {
            // An empty sensor id is passed on as null, so the wrapped logger gets null for both
            // null and empty input.
            if (String.IsNullOrEmpty(sensorId)) {
                _logger = new Lordalix.Logging.Logger(null, loglevel);
                return;
            }
            _logger = new Lordalix.Logging.Logger(sensorId, loglevel);
        }

        private string GetFormated(string msg, params object[] args) {
            // Placeholders are rewritten to positional form before String.Format fills them from
            // args in order.
            return String.Format(Logger.NameFormatToPositionalFormat(msg), args);
        }

        public override void Log(LogLevel level, string msg, params object[] args) {
            switch (level) {
                case LogLevel.Debug:
                    _logger.Debug(GetFormated(msg, args));
                    break;
                case LogLevel.Info:
                    _logger.Info(GetFormated(msg, args));
                    break;
                case LogLevel.Warn:
                    _logger.Warn(GetFormated(msg, args));
                    break;
                case LogLevel.Error:
                    _logger.Error(GetFormated(msg, args));
                    break;
                case LogLevel.Fatal:
                    _logger.Fatal(GetFormated(msg, args));
                    break;
                // Any level not listed above is logged as an error rather than dropped.
                default:
                    _logger.Error(GetFormated(msg, args));
                    break;
            }
        }
    }

    public class LogManager : global::Dicom.Log.LogManager {
        private global::Dicom.Log.Logger _logger;

        public LogManager(global::Dicom.Log.Logger logger) {
            _logger = logger;
        }

        /// <summary>
        /// The name is ignored, so every logger requested through this manager is the one given to
        /// the constructor.
        /// </summary>
        protected override Dicom.Log.Logger GetLoggerImpl(string name) {
            return _logger;
        }
    }
}
