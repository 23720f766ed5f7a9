using Lordalix.Config;
using Lordalix.Logging;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace NetAppUtils
{
    public static class Utils
    {
        public const string ExceptionAuthenticationError = "Authentication failed: check user and password of the NetApp account";

        /// <summary>
        /// Create a Logger, with debug logging if debug is enabled (the debug value is the sensor id
        /// that names the log file).
        /// </summary>
        public static Logger CreateLogger(Config cfg)
        {
            string debug = cfg["debug"] as string;
            if (String.IsNullOrEmpty(debug))
            {
                return new Logger(null, false);
            }
            Logger logger = new Logger(debug, true);
            logger.Info($"Entry Assembly: {Assembly.GetEntryAssembly()?.FullName}");
            logger.Info($"Now: {DateTime.Now} - UTC-Now: {DateTime.UtcNow}");
            return logger;
        }

        /// <summary>
        /// Converts one value of an ONTAPI reply; a missing or malformed value throws naming the field.
        /// </summary>
        public static T Convert<T>(string value, string field)
        {
            try
            {
                return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new FormatException(string.Format("Value of {0} is no {1}: '{2}'", field, typeof(T).Name, value), e);
            }
        }

        /// <summary>The counters a sensor kept from its last run, in the file "name" of the cache folder.</summary>
        public static SensorSetting findCounterHistory(string cacheDir, string name)
        {
            Directory.CreateDirectory(cacheDir);
            return new SensorSetting(Path.Combine(cacheDir, name + ".txt"));
        }
    }
}
