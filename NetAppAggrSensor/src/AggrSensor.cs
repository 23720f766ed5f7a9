/*
 * Runs as a command-line sensor that reads connection and aggregate settings from its arguments,
 * queries a NetApp server for one aggregate's counters and prints a single Prtg result to standard
 * output. Main registers the config items, parses the arguments, then builds a NetAppServer from
 * the same config, reads the version data and fetches the aggregate counters by UUID. Latency
 * comes from the difference between the current cumulative counters and those cached under the
 * sensor ID by the previous run, so each successful run must store its counters for the next.
 * Failures are mapped by exception type to an error result, which is printed instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NetAppUtils;
using Lordalix.Config;
using Lordalix.Xml;

namespace Lordalix
{
    /// <summary>
    /// Holds only the entry point; the only state carried from one run to the next is the counter
    /// cache.
    /// </summary>
    class AggrSensor
    {
        /// <summary>
        /// Builds the whole result in one pass: parse the config, connect, read the counters, add
        /// channels, print.
        /// </summary>
        static void Main(string[] args)
        {
            Prtg result;
            // Get Configuration
            Config.Config  config = Config.Config.Instance;
            // The lookups below mix each item's first and second name (config["Host"],
            // config["sensorid"]), so renaming either name of an item can break a lookup.
            config.Items.Add(new ConfigItem("Host", "host", "The host address of the server", true, true));
            config.Items.Add(new ConfigItem("User", "user", "The user to login", true, true));
            config.Items.Add(new ConfigItem("Password", "password", "The password for login", true, true));

            // Port defaults to 443 and is bounded to 1–65535 by Minimum and Maximum.
            config.Items.Add(new ConfigItemInteger("Port", "port", "The port of the server", 443) { Minimum = 1, Maximum = 65535 });
            config.Items.Add(new ConfigItem("SensorID", "sensorid", "The ID of the sensor", true, true));
            // Stored as an integer and turned into a bool further down, so 0 means plain HTTP and
            // any other number means HTTPS.
            config.Items.Add(new ConfigItemInteger("HTTPS", "https", "Use secure connection via HTTPS", 1));
            config.Items.Add(new ConfigItemInteger("Timeout", "timeout", "Timeout limit", 60));

            config.Items.Add(new ConfigItem("AggrUUID", "aggruuid", "Aggregate UUID", true, true));
            config.Items.Add(new ConfigItem("Cache", "cache", "Path to cache directory", true, true));
            config.Items.Add(new ConfigItem("Debug", "debug", "Enable Debug Log and set Sensor ID to be used for Logfile Name", false, true));

            string error = null;
            // Parsing must come before any indexer read; on failure the parser's message is
            // printed as an error result and the process exits before the server is contacted.
            if (!config.parseArguments(args, out error))
            {
                // Cannot parse arguments
                result = new Prtg("error " + error, true);
                // The logger does not exist yet at this point, so the console output is the only
                // report of a parse failure.
                Console.WriteLine(result);
                return;                
            }

            string host = (string)config["Host"];
            string user = (string)config["User"];
            string passwd = (string)config["Password"];
            int port = (int)(config["port"]);
            int timeout = (int)(config["Timeout"]);
            // The "as string" reads give null instead of throwing; a null sensor ID still forms
            // the cache name "Cache of Sensor ".
            string sensorid = config["sensorid"] as string;
            // Convert.ToBoolean on the boxed integer gives false for 0 and true for any other
            // value, e.g. the default 1 gives true.
            bool https = Convert.ToBoolean(config["https"]);
            // Created before the try so that every catch block below can log through it.
            var logger = Utils.CreateLogger(config);
            string cache = config["Cache"] as string;
            string aggruuid = config["aggruuid"] as string;
            
            try
            {
                // Connect
                NetAppOntapAPI.NetAppServer server = new NetAppOntapAPI.NetAppServer(config, ref logger);
                // Start
                logger.Debug($"Server: {server.Info()}");
                // Get Version
                Dictionary<string, string> version = server.getVersion();

                // A key missing from the version dictionaries throws KeyNotFoundException, which
                // the last catch reports as "Error".
                int cver_gen = Utils.Convert<int>(version["generation"], "gen");
                int cver_major = Utils.Convert<int>(version["major"], "major");
                int cver_minor = Utils.Convert<int>(version["minor"], "minor");
                Dictionary<string, string> api = server.getAPIVersion();
                int api_major = Utils.Convert<int>(api["major-version"], "api_major");
                int api_minor = Utils.Convert<int>(api["minor-version"], "api_minor");
                logger.Debug($"Ontapi: {api_major}.{api_minor}");

                // Get Data
                Dictionary<string, string> aggr = server.getAggrCounter(aggruuid);
                // Starts as an OK result; every channel below is appended to it and it is printed
                // only after all of them are added.
                result = new Prtg("OK");
                
                
                // Status                
                int state;               
                // These codes are what the aggrstate value lookup attached to the Aggregate State
                // channel maps. Any state that is not listed is reported as 3.
                switch(aggr["state"])
                {
                    case "online":
                            state = 0; break;
                    case "offline":
                        state = 1; break;
                    case "restricted":
                        state = 2; break;
                    default:
                        state = 3; break;
                }
                // Both sizes are converted to double so the division is not integer division, e.g.
                // 250 available of 1000 total gives 25; a warning shows below 10 % and an error
                // below 5 %.
                double value = Utils.Convert<double>(aggr["size-available"], "size av") / Utils.Convert<double>(aggr["size-total"], "size total") * 100;
                result.Results.Add(new Result("Bytes Free %", value) { Unit = UnitType.Percent, LimitMode = true, LimitMinWarning = 10, LimitMinError = 5, DecimalMode = DecimalModeType.Auto });

                // The raw available byte count, shown in gigabytes as an absolute value.
                result.Results.Add(new Result("Bytes Free", Utils.Convert<ulong>(aggr["size-available"], "byte free")) { Unit = UnitType.BytesDisk, VolumeSize = SizeType.GigaBytes, Mode = ModeType.Absolute, DecimalMode = DecimalModeType.Auto });


                result.Results.Add(new Result("Files ", Utils.Convert<ulong>(aggr["files-used"], "files used")) { Unit = UnitType.Count });

                // Disk count is reported as a plain absolute number.
                result.Results.Add(new Result("Disks #", Utils.Convert<ulong>(aggr["disk-count"], "disk-count")) { Unit = UnitType.Count, Mode = ModeType.Absolute});
                long user_read_blocks = Utils.Convert<long>(aggr["user_read_blocks"], "blocks read");
                // These block and operation counters are cumulative, so Difference mode shows the
                // change since the previous reading instead of the running total.
                result.Results.Add(new Result("Blocks read", user_read_blocks) { Unit = UnitType.Count, Mode=ModeType.Difference, DecimalMode=DecimalModeType.Auto, ValueLookup="" });
                long user_write_blocks = Utils.Convert<long>(aggr["user_write_blocks"], "blocks written");
                result.Results.Add(new Result("Blocks written", user_write_blocks) { Unit = UnitType.Count, Mode = ModeType.Difference, ValueLookup = "", DecimalMode = DecimalModeType.Auto});
                long user_reads = Utils.Convert<long>(aggr["user_reads"], "user reads");
                result.Results.Add(new Result("User reads ", user_reads) { Unit = UnitType.Count, Mode = ModeType.Difference, ValueLookup = "", DecimalMode = DecimalModeType.Auto });
                long user_writes = Utils.Convert<long>(aggr["user_writes"], "user writes");
                result.Results.Add(new Result("User writes", user_writes) { Unit = UnitType.Count, Mode = ModeType.Difference, ValueLookup = "", DecimalMode = DecimalModeType.Auto});

                // A failure anywhere in this block is only logged; channels added before the
                // failing step stay, and the sensor still reports OK with the state channel.
                try
                {
                    long write_data = Utils.Convert<long>(aggr["write_data"], "write_data");
                    result.Results.Add(new Result("Data written", write_data) { Unit = UnitType.BytesDisk, Mode = ModeType.Difference, ValueLookup = "", DecimalMode = DecimalModeType.Auto});
                    long read_data = Utils.Convert<long>(aggr["read_data"], "read_data");
                    result.Results.Add(new Result("Data read", read_data) { Unit = UnitType.BytesDisk, Mode = ModeType.Difference, ValueLookup = "", DecimalMode = DecimalModeType.Auto });

                    // Calculate Latency
                    SensorSetting cache_values = Utils.findCounterHistory(cache, "Cache of Sensor " + sensorid);
                    // First Run or no Values since last run? Set Latency to Zero
                    if (!(cache_values.CounterExists("latency")) && !cache_values.CounterExists("total_transfers"))
                    {
                        // Both counters are seeded with zero so the GetCounter calls below find
                        // them; the zeros fail the greater-than-zero test, so the first run adds
                        // no Latency channel.
                        cache_values.AddCounter("latency", "0");
                        cache_values.AddCounter("total_transfers", "0");
                    }

                    // Current cumulative values; a missing key or bad number throws here and lands
                    // in the inner catch.
                    ulong latency = Utils.Convert<ulong>(aggr["latency"], "latency");
                    ulong total_transfers = Utils.Convert<ulong>(aggr["total_transfers"], "total_transfers");

                    // Both cached values must be above zero; otherwise this run only stores the
                    // current counters for the next one.
                    if ((cache_values.GetCounter<ulong>("latency") > 0) && (cache_values.GetCounter<ulong>("total_transfers") > 0))
                    {
                        ulong last_latency = cache_values.GetCounter<ulong>("latency");
                        ulong last_transfer = cache_values.GetCounter<ulong>("total_transfers");
                        // Very unlikely
                        // Equal Value - latency is 0
                        // Counters below their cached values (reset by a controller restart) give no
                        // Latency channel on this run.
                        if (total_transfers == last_transfer)
                        {
                            // is 0                        
                            result.Results.Add(new Result("Latency", 0L) { Unit = UnitType.TimeSeconds, DecimalMode = DecimalModeType.Auto});
                        }
                        else if (latency >= last_latency && total_transfers > last_transfer)
                        {
                            // Average latency per transfer is the change in the cumulative latency
                            // counter divided by the change in transfers since the cached run,
                            // e.g. (5,000,000 - 4,000,000) / (1,200 - 1,000) = 5,000.
                            ulong current_lat = (latency - last_latency) / (total_transfers - last_transfer);
                            // Integer division by 1000, so 5,000 gives 5 and anything under 1,000
                            // gives 0.
                            result.Results.Add(new Result("Latency", current_lat / 1000) { Unit = UnitType.TimeSeconds, DecimalMode = DecimalModeType.Auto});
                        }
                    }

                    // Stored only after the comparison above; writing them first would make every
                    // difference zero.
                    cache_values.SetCounter("latency", latency.ToString());
                    cache_values.SetCounter("total_transfers", total_transfers.ToString());                    
                }
                catch (Exception e)
                {
                    // Logs and swallows the error so the outer result is still printed with the
                    // channels gathered so far.
                    logger.Error($"Error Exception: {e.Message}");
                    if (e.InnerException != null)
                    {
                        logger.Error($"Error Exception Inner Exception: {e.InnerException.Message}");
                    }
                }
                // Added after the inner try so the state channel appears even when the data or
                // latency step fails; it uses the value lookup named here for its codes.
                result.Results.Add(new Result("Aggregate State", state) { Unit = UnitType.Custom, ValueLookup = "prtg.standardlookups.netapp.aggrstate" });
                // Finalize, print Output
                Console.WriteLine(result.ToString());

            }
            catch (TimeoutException e)
            {
                // The message is appended to "Timeout" with no separator, and this path writes
                // nothing to the log.
                result = new Prtg("Timeout" + e.Message, true);
                Console.WriteLine(result.ToString());
            }
            catch (NetApp.Manage.NaAuthException e)
            {
                // The NetApp-specific catches must stay ahead of the general Exception catch,
                // which the compiler rejects if it comes first.
                logger.Error($"Auth Error Exception: {e.Message}");
                if (e.InnerException != null)
                {
                    logger.Error($"Auth Error Exception Inner Exception: {e.InnerException.Message}");
                }
                // Uses the shared text from Utils rather than the exception message, so the
                // details appear only in the log.
                result = new Prtg(Utils.ExceptionAuthenticationError, true);

                Console.WriteLine(result.ToString());
            }
            catch (NetApp.Manage.NaApiFailedException e)
            {
                logger.Error($"API Failed Exception: {e.Message}");
                if (e.InnerException != null)
                {
                    logger.Error($"API Failed Exception Inner Exception: {e.InnerException.Message}");
                }
                // The API failure message is logged but only the fixed text "API failed" is
                // printed.
                result = new Prtg("API failed", true);

                Console.WriteLine(result.ToString());
            }
            catch (NetApp.Manage.NaProtocolException e)
            {
                logger.Error($"Protocol Error Exception: {e.Message}");
                if (e.InnerException != null)
                {
                    logger.Error($"Protocol Error Exception Inner Exception: {e.InnerException.Message}");
                }
                // As with the API failure, the printed text is fixed and the details stay in the
                // log.
                result = new Prtg("Protocol Error", true);

                Console.WriteLine(result.ToString());
            }
            catch (Exception e)
            {
                // Catches everything else from the outer block, such as a missing counter key or a
                // failed conversion before the inner try.
                logger.Error($"Error Exception: {e.Message}");
                if (e.InnerException != null)
                {
                    logger.Error($"Error Exception Inner Exception: {e.InnerException.Message}");
                }
                // A fixed "Error" text; the real cause is in the log only.
                result = new Prtg("Error", true);

                Console.WriteLine(result.ToString());
            }

            // Check if the Debugger is Attached (Visual Studio) and Wait for Key befor Closing the Console
            if (Debugger.IsAttached)
            {
                Console.ReadLine();
            }

        }
    
    }
}
