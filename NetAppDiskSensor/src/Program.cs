/*
 * Reads performance counters for one disk, chosen by its UUID, from a NetApp ONTAP cluster and
 * prints a PRTG sensor result to standard output. Main first registers the command-line options
 * and parses them. It then connects, logs the system and API versions, fetches the disk counters,
 * and turns them into channels. Ops latency is computed from the change since the previous run,
 * using counters kept in a per-sensor cache that is updated at the end of each run. Argument
 * errors and exceptions inside the main try block become a Prtg object flagged as an error instead
 * of an unhandled crash.
 */
using System;
using System.Collections.Generic;
using Lordalix.Xml;
using Lordalix.Config;
using Lordalix.Logging;
using NetAppOntapAPI;
using NetAppUtils;

namespace Lordalix
{
    class Program
    {
        /// <summary>
        /// Builds exactly one Prtg result per run and writes it with Console.WriteLine. Each catch
        /// block replaces the result, so only one result is printed per path.
        /// </summary>
        static void Main(string[] args)
        {
            Prtg xml;
            Config.Config config = Config.Config.Instance;

            // The options must be registered before parseArguments is called, because parsing
            // matches the arguments against these items.
            config.Items.Add(new ConfigItem("Host", "host", "The host address of the server", true, true));
            config.Items.Add(new ConfigItem("User", "user", "The user to login", true, true));
            config.Items.Add(new ConfigItem("Password", "password", "The password for login", true, true));
            // Port defaults to 443 and is limited to the range 1 to 65535.
            config.Items.Add(new ConfigItemInteger("Port", "port", "The port of the server", 443) { Minimum = 1, Maximum = 65535 });
            config.Items.Add(new ConfigItemInteger("HTTPS", "https", "Use secure connection via HTTPS", 1));
            config.Items.Add(new ConfigItem("SensorID", "sensorid", "The ID of the sensor", true, true));
            config.Items.Add(new ConfigItemInteger("Timeout", "timeout", "Timeout limit", 60));
            config.Items.Add(new ConfigItem("DiskUUID", "diskuuid", "Disk UUID", true, true));
            config.Items.Add(new ConfigItem("Debug", "debug", "Enable Debug Log and set Sensor ID to be used for Logfile Name", false, true)); //optional
            config.Items.Add(new ConfigItem("Cache", "cache", "Path to cache directory", true, true));

            string error;
            // When parsing fails, only the parser's error text is printed as an error result, and
            // Main returns before any connection is attempted.
            if (!config.parseArguments(args, out error))
            {
                xml = new Prtg(error, true);
                Console.WriteLine(xml);
                return;
            }

            //Collect Arguments
            string host = config["Host"] as string;
            string user = config["User"] as string;
            string password = config["Password"] as string;
            int port = (int)config["port"];
            string sensorID = config["sensorid"] as string;
            int timeout = (int)config["Timeout"];
            string cachePath = config["Cache"] as string;
            // Convert.ToBoolean on an integer gives true for any non-zero value, so the default of
            // 1 means HTTPS is used.
            bool https = Convert.ToBoolean(config["https"]);

            //get Logger
            Logger logger = Utils.CreateLogger(config);

            //config DiskUUID
            string diskuuid = config["DiskUUID"] as string;



            try
            {
                // The server object receives the whole config rather than the single values read
                // above, and it gets the logger by reference.
                NetAppServer cluster = new NetAppServer(config, ref logger);

                logger.Debug(string.Format("Server: {0}", cluster.Info()));



                // A missing key in the returned dictionary throws KeyNotFoundException, which
                // reaches the generic catch at the end.
                Dictionary<string, string> version = cluster.getVersion();
                int gen = Utils.Convert<int>(version["generation"], "gen");
                int major = Utils.Convert<int>(version["major"], "major");
                int minor = Utils.Convert<int>(version["minor"], "minor");

                // hole api version
                Dictionary<string, string> apiversion = cluster.getAPIVersion();
                int api_major = Utils.Convert<int>(apiversion["major-version"], "api_major");
                int api_minor = Utils.Convert<int>(apiversion["minor-version"], "api_minor");
                logger.Debug($"Ontapi: {api_major}.{api_minor}");

                /*  
                hole die performace data aus api
                */
                Dictionary<string, string> disk = cluster.getDiskCounter(diskuuid);


                xml = new Prtg("OK");

                // The cache name includes the sensor ID, so each sensor keeps its own counter
                // history under the cache path.
                SensorSetting counterHistory = Utils.findCounterHistory(cachePath, $"Cache of Sensor {sensorID}");

                //adding counter to counter_history
                try
                {
                    // On the first run both counters are seeded with "0". The later check for
                    // values above zero treats 0 as "no previous sample", so no latency channel
                    // appears until the second run. If only one of the two counters exists,
                    // nothing is seeded.
                    if (
                        !counterHistory.CounterExists("operation_latency") && !counterHistory.CounterExists("total_transfers")
                    )
                    {
                        counterHistory.AddCounter("operation_latency", "0");
                        counterHistory.AddCounter("total_transfers", "0");
                    }




                }
                catch (Exception e)
                {
                    // A failure here is only logged, and the run goes on to read the channels.
                    logger.Error("Error counterHistroy:" + e);
                    logger.Error("Stacktrance :", e);
                }

                try
                {
                    /* ---------------------------
                    data read - gelesene daten
                    --------------------------- */

                    long read_data = Utils.Convert<long>(disk["read_data"], "data read");
                    // Absolute mode passes the raw counter to PRTG as given. Any rate calculation
                    // is left to PRTG and is not done here.
                    xml.Results.Add(new Result("Data Read", read_data)
                    {
                        Unit = UnitType.BytesBandwidth,
                        Mode = ModeType.Absolute,
                        DecimalMode = DecimalModeType.Auto
                    });



                    /* ---------------------------
                    data write - geschriebene daten
                    --------------------------- */
                    long write_data = Utils.Convert<long>(disk["write_data"], "data write");
                    xml.Results.Add(new Result("Data Write", write_data)
                    {
                        Unit = UnitType.BytesBandwidth,
                        Mode = ModeType.Absolute,
                        DecimalMode = DecimalModeType.Auto
                    });


                    /* ---------------------------
                    read-ops - anzahl Lesevorgänge
                    --------------------------- */
                    long read_ops = Utils.Convert<long>(disk["read_ops"], "read ops");
                    xml.Results.Add(new Result("Read Ops", read_ops)
                    {
                        Unit = UnitType.Count,
                        Mode = ModeType.Absolute,
                        DecimalMode = DecimalModeType.Auto
                    });

                    /* ---------------------------
                    write-ops - anzahl Schreibvorgänge
                    --------------------------- */
                    long write_ops = Utils.Convert<long>(disk["write_ops"], "write ops");
                    xml.Results.Add(new Result("Write Ops", write_ops)
                    {
                        Unit = UnitType.Count,
                        Mode = ModeType.Absolute,
                        DecimalMode = DecimalModeType.Auto
                    });



                    /* ---------------------------
                    rechnet ops_latency =  operation_latency / Total_transfers
                    --------------------------- */
                    ulong operation_latency = Utils.Convert<ulong>(disk["operation_latency"],"operation_latency");
                    ulong total_transfers = Utils.Convert<ulong>(disk["total_transfers"],"total_transfers");
                   
                    // Both cached values must be non-zero, which rules out the seeded first run.
                    if (counterHistory.GetCounter<ulong>("operation_latency") > 0 && counterHistory.GetCounter<ulong>("total_transfers") > 0) {
                        
                        // Example: if the cached values are latency 5,000,000 and transfers 1,000,
                        // and the current ones are 5,600,000 and 1,300, then 600,000 / 300 =
                        // 2,000, reported as 2.0. Integer division drops any remainder before the
                        // value is divided by 1000.0.
                        ulong prev_operation_latency   = counterHistory.GetCounter<ulong>("operation_latency");
                        ulong prev_total_transfers     = counterHistory.GetCounter<ulong>("total_transfers");

                   
                        // With no new transfers since the last run the divisor would be zero, so a
                        // latency of 0 is reported instead of dividing. Counters below the cached
                        // ones (reset, e.g. by a reboot) give no latency channel on this run.
                        if (prev_total_transfers == total_transfers)
                        {
                            // This branch also runs when the latency counter has gone down but the
                            // transfer count is unchanged.
                            xml.Results.Add(new Result("Ops latency", 0L)
                            {
                                Unit = UnitType.Custom,
                                DecimalMode = DecimalModeType.Auto
                            });
                        }
                        else if (operation_latency >= prev_operation_latency && total_transfers > prev_total_transfers)
                        {
                            // convert to µs
                            ulong ops_latency = (operation_latency - prev_operation_latency) / (total_transfers - prev_total_transfers);

                            // convert to milisek 1000µs = 1 ms
                            xml.Results.Add(new Result("Ops latency", ops_latency / 1000.0)
                            {
                                Unit = UnitType.Custom,
                                DecimalMode = DecimalModeType.Auto
                            });

                        }

                    }

                    // The current values become the baseline whether or not a latency channel was
                    // added. After a counter reset, the lower values are used for the next
                    // difference. Any exception earlier in this block skips this update.
                    counterHistory.SetCounter("operation_latency", operation_latency.ToString());
                    counterHistory.SetCounter("total_transfers", total_transfers.ToString());


                }
                catch (Exception e)
                {
                    // The error replaces the whole result, so any channels already added are
                    // dropped and PRTG sees only the generic error.
                    logger.Error("Inner exception setChannels/Calc :" + (e.InnerException?.Message ?? e.Message));
                    logger.Error("Stacktrance :" + e);
                    xml = new Prtg("Error", true);
                }

                // This prints either the channel result or the error set by the inner catch.
                Console.WriteLine(xml);


            }
            catch (TimeoutException te)
			{
                // The exception message is appended straight after "Timeout" with no separator.
                xml = new Prtg("Timeout" + te.Message, true);
                Console.WriteLine(xml);
            }
            catch (NetApp.Manage.NaAuthException e)
            {
                // The authentication details go only to the log. The sensor shows the shared
                // message held in Utils.
                logger.Error(string.Format("Auth Error Exception: {0}", e.Message));
                if (e.InnerException != null)
				{
                    logger.Error(string.Format("Auth Error Exception Inner Exception: {0}", e.InnerException.Message));
                }
                xml = new Prtg(Utils.ExceptionAuthenticationError, true);
                Console.WriteLine(xml);
            }
            catch (NetApp.Manage.NaApiFailedException e)
            {
                // For a failed API call, the log gets the message and any inner message, while the
                // sensor shows only "API failed".
                logger.Error(string.Format("API Failed Exception: {0}", e.Message));
                if (e.InnerException != null)
                {
                    logger.Error(string.Format("API Failed Exception Inner Exception: {0}", e.InnerException.Message));
                }
                xml = new Prtg("API failed", true);
                Console.WriteLine(xml);
            }
            catch (NetApp.Manage.NaProtocolException e)
            {
                // Protocol failures are logged in the same way, and the sensor shows "Protocol
                // Error".
                logger.Error(string.Format("Protocol Error Exception: {0}", e.Message));
                if (e.InnerException != null)
                {
                    logger.Error(string.Format("Protocol Error Exception Inner Exception: {0}", e.InnerException.Message));
                }
                xml = new Prtg("Protocol Error", true);
                Console.WriteLine(xml);
            }
            catch (Exception e)
            {
                // This handler catches everything not matched above. It must stay last, or it
                // would catch the more specific NetApp exceptions first.
                logger.Error(string.Format("Error Exception: {0}", e.Message));
                if (e.InnerException != null)
                {
                    logger.Error(string.Format("Error Exception Inner Exception: {0}", e.InnerException.Message));
                }
                xml = new Prtg("Error", true);
                Console.WriteLine(xml);
            }

            // With a debugger attached, the run waits for Enter so the console output stays
            // visible.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Console.ReadLine();
            }
        }
    }
}
