using System.Management.Automation;
using Lordalix.Config;
using Lordalix.Logging;

namespace ExchangeSensorPS
{
    public static class Utils
    {
        /// <summary>
        /// The Debugfile item holds the sensor id; given, the log is written at debug level to that
        /// sensor's log file, otherwise nowhere.
        /// </summary>
        public static Logger CreateLogger(Config config)
        {
            var sensorId = config["Debugfile"] as string;
            return new Logger(sensorId, !string.IsNullOrEmpty(sensorId));
        }

        public static void LogPSObject(Logger logger, PSObject item)
        {
            logger.Debug("  object: " + item);
            foreach (var property in item.Properties)
            {
                logger.Debug(string.Format("    {0}: {1}", property.Name, property.Value));
            }
        }
    }
}
