using Lordalix.Config;
using Lordalix.Logging;
using System;
using System.Reflection;

namespace DicomUtils {

    public static class Utils {

        /// <summary>
		/// Create a Logger, with debug logging if debug is enabled.
		/// </summary>
		public static Logger CreateLogger(Config cfg) {
            // The debug value doubles as the sensor id for the log file name; empty or missing
            // disables debug logging.
            string debug = cfg["debug"] as string;
            if (String.IsNullOrEmpty(debug)) {
                return new Logger(null, false);
            }
            Logger logger = new Logger(debug, true);
            // GetEntryAssembly can return null when not started from a managed entry point.
            logger.Info($"Entry Assembly: {Assembly.GetEntryAssembly().FullName}");
            logger.Info($"Now: {DateTime.Now} - UTC-Now: {DateTime.UtcNow}");
            return logger;
        }

        public static string HandleException(Exception e, Logger log) {
            string msg;
            switch (e) {
                case TimeoutException _:
                    msg = "Request timed out";
                    break;
                case AggregateException a:
                    // A single inner exception is unwrapped so the message matches that exception
                    // directly.
                    if (a.InnerExceptions.Count == 1) {
                        msg = HandleException(a.InnerException, log);
                    } else {
                        msg = "Multiple Errors: ";
                        foreach(Exception ie in a.InnerExceptions) {
                            // Each inner exception is also logged by the recursive call, so nested
                            // errors are logged more than once.
                            msg = $"{msg} - {HandleException(ie , log)}";
                        } 
                    }
                    break;
                default:
                    msg = "Error: " + e.Message;
                    break;
            }
            // Logger may be null; the message is still returned for the sensor result.
            // The texts go in as arguments, since a brace in them would break the log's format.
            log?.Error("{msg}: {error}", msg, e.Message);
            return msg;
        }

        /// <summary>
        /// Add config items to configuration and parse given arguments.
        /// Throw exception on parse errors.
        /// </summary>
        public static void LoadConfig(ref Config config, string[] args) {
            string parseErrors = "";
            config.Items.Add(new ConfigItem("Host", "host", "Host address of the DICOM server", true, true));
            // Port defaults to 104 and must lie within 1 to 65535.
            config.Items.Add(new ConfigItemInteger("Port", "port", "Port of the DICOM interface", 104) { Minimum = 1, Maximum = 65535 });
            config.Items.Add(new ConfigItem("SourceAET", "SourceAET", "Application Entity Title (AET) of PRTG", true, true));
            config.Items.Add(new ConfigItem("TargetAET", "TargetAET", "Application Entity Title (AET) of target system", true, true));
            config.Items.Add(new ConfigItem("Debug", "debug", "Enable Debug Log and set Sensor ID to be used for Logfile Name", false, true));
            // Timeout in seconds; Client.Create subtracts ten seconds from it, so values of ten or
            // less leave no send time.
            config.Items.Add(new ConfigItemInteger("Timeout", "timeout", "Timeout limit", 60));

            config.parseArguments(args, out parseErrors);

            // Any parse error aborts startup before a client is created.
            if (parseErrors != "") {
                throw new Exception("Invalid arguments: " + parseErrors);
            }
        }
    }
}
