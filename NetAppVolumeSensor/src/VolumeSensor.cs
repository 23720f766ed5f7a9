/*
 * Reads command-line options into a config object, then queries a storage server for one volume's
 * counters and snapshot statistics, and prints them as a Prtg result. If parsing fails, an error
 * result is printed and nothing else runs. Otherwise a logger is built from the parsed config and
 * handed to NetAppServer. The server then supplies the API version (only logged), the volume
 * counters and snapshot figures, in that order. Each raw counter is converted to a number and
 * added as one result channel. Every failure inside the try block is turned into a single error
 * result.
 */
using Lordalix.Config;
using Lordalix.Logging;
using Lordalix.Xml;
using NetAppUtils;
using NetAppOntapAPI;
using System;

namespace Lordalix
{
    class VolumeSensor
    {

        /// <summary>
        /// Define Command Line Arguments Object .
        /// </summary>
        private static Lordalix.Config.Config GetConfig()
        {
            Lordalix.Config.Config config = Lordalix.Config.Config.Instance;

            config.Items.Add(new ConfigItem("Host", "host", "The host address of the server", true, true));
            config.Items.Add(new ConfigItem("User", "user", "The user to login", true, true));
            config.Items.Add(new ConfigItem("Password", "password", "The password for login", true, true));
            // The default of 443 lies inside the 1–65535 range, which is the full span of TCP port
            // numbers.
            config.Items.Add(new ConfigItemInteger("Port", "port", "The port of the server", 443) { Minimum = 1, Maximum = 65535 });
            config.Items.Add(new ConfigItemInteger("HTTPS", "https", "Use secure connection via HTTPS", 1));
            config.Items.Add(new ConfigItem("SensorID", "sensorid", "The ID of the sensor", true, true));
            config.Items.Add(new ConfigItemInteger("Timeout", "timeout", "Timeout limit", 60));
            config.Items.Add(new ConfigItem("UUID", "uuid", "Volume UUID", true, true));
            config.Items.Add(new ConfigItem("Debug", "debug", "Enable Debug Log and set Sensor ID to be used for Logfile Name", false, true));
            config.Items.Add(new ConfigItem("Cache", "cache", "Path to cache directory", false, true));

            return config;
        }

        /// <summary>
        /// Sensor entry point.
        /// </summary>
        static void Main(string[] args)
        {
            Lordalix.Config.Config config = GetConfig();
            string error;
            // parseArguments reports failure through its return value and puts the text in error.
            // This happens before the logger exists, so a bad command line is only printed, never
            // logged.
            if (!config.parseArguments(args, out error))
            {
                Console.WriteLine(new Prtg(error, true));
                return;
            }

            

            // The logger is built only after parsing, because it is built from the config values.
            // The catch blocks below depend on it.
            Logger log = Utils.CreateLogger(config);

            // The as cast yields null instead of throwing if the stored value is not a string.
            string uuid = config["UUID"] as string;

            try
            {
                // The logger is passed by ref, so the catch blocks log through whatever
                // NetAppServer leaves in the variable.
                NetAppServer netapp_server = new NetAppServer(config, ref log);
                log.Debug(string.Format("Server: {0}", netapp_server.Info()));

                // The major and minor version are only written to the debug log. Nothing below
                // branches on them.
                var apiver = netapp_server.getAPIVersion();

                long api_major = Utils.Convert<long>(apiver["major-version"], "api_major");
                long api_minor = Utils.Convert<long>(apiver["minor-version"], "api_minor");

                log.Debug(string.Format("Ontapi: {0}.{1}", api_major, api_minor));

                var volume = netapp_server.getVolumeCounter(uuid);

                Prtg prtg = new Prtg("OK");

                // Volume
                long percentage_size_used = Utils.Convert<long>(volume["percentage-size-used"], "percentage-size-used");

                // The counter gives space used, so free space is its complement. For example, 37
                // used gives 63 free.
                prtg.Results.Add(new Result("Size free %", (100 - percentage_size_used)) { Unit = UnitType.Percent, DecimalMode = DecimalModeType.Emit1 });

                long size_available = Utils.Convert<long>(volume["size-available"], "size-available");

                prtg.Results.Add(new Result("Size free", size_available) { Unit = UnitType.BytesBandwidth, DecimalMode = DecimalModeType.Emit1 });

                // Overwrite
                long overwrite_reserve = Utils.Convert<long>(volume["overwrite-reserve"], "overwrite-reserve");
                long overwrite_reserve_used = Utils.Convert<long>(volume["overwrite-reserve-used"], "overwrite-reserve-used");

                // These two channels are added only when some reserve is in use. The number of
                // channels in the output therefore varies from run to run.
                if (overwrite_reserve_used != 0)
                {
                    // The ternary avoids dividing by zero when no reserve is configured. Integer
                    // division truncates: reserve 1000 with 250 used gives 75, and reserve 3 with
                    // 1 used gives 200/3 = 66.
                    long overwrite_reserve_free_percent = overwrite_reserve != 0 ? ((overwrite_reserve - overwrite_reserve_used) * 100) / overwrite_reserve : 0;
                    prtg.Results.Add(new Result("Overwrite reserve free", (overwrite_reserve - overwrite_reserve_used))
                    {
                        Unit = UnitType.BytesBandwidth,
                        DecimalMode = DecimalModeType.Emit1
                    });

                    prtg.Results.Add(new Result("Overwrite reserve free %", overwrite_reserve_free_percent)
                    {
                        Unit = UnitType.Percent,
                        DecimalMode = DecimalModeType.Emit1
                    });
                }

                // Status
                string status = volume["state"];
                // The volume state becomes the sensor's message text.
                prtg.Text = status;

                // Snapshots
                long snapshot_reserve_used = Utils.Convert<long>(volume["percentage-snapshot-reserve-used"], "percentage-snapshot-reserve-used");
                // Same complement as above, so 20 percent of the snapshot reserve used gives 80
                // free.
                prtg.Results.Add(new Result("Snapshot reserve free %", (100 - snapshot_reserve_used))
                {
                    Unit = UnitType.Percent,
                    DecimalMode = DecimalModeType.Emit1
                });

                // size is not reported on its own. It is the base for the physical free-bytes
                // channel further down.
                long size = Utils.Convert<long>(volume["size"], "size");

                // Efficiency
                long compression_space_saved = Utils.Convert<long>(volume["compression-space-saved"], "compression-space-saved");
                prtg.Results.Add(new Result("Compression savings bytes", compression_space_saved)
                {
                    Unit = UnitType.BytesBandwidth,
                    DecimalMode = DecimalModeType.Emit1
                });

                long percentage_compression_space_saved = Utils.Convert<long>(volume["percentage-compression-space-saved"], "percentage-compression-space-saved");

                prtg.Results.Add(new Result("Compression savings %", percentage_compression_space_saved)
                {
                    Unit = UnitType.Percent,
                    DecimalMode = DecimalModeType.Emit1
                });

                long deduplication_space_saved = Utils.Convert<long>(volume["deduplication-space-saved"], "deduplication-space-saved");

                prtg.Results.Add(new Result("Deduplication savings bytes", deduplication_space_saved)
                {
                    Unit = UnitType.BytesBandwidth,
                    DecimalMode = DecimalModeType.Emit1
                });

                long percentage_deduplication_space_saved = Utils.Convert<long>(volume["percentage-deduplication-space-saved"], "percentage-deduplication-space-saved");

                prtg.Results.Add(new Result("Deduplication savings %", percentage_deduplication_space_saved)
                {
                    Unit = UnitType.Percent,
                    DecimalMode = DecimalModeType.Emit1
                });

                long total_space_saved = deduplication_space_saved + compression_space_saved;
                prtg.Results.Add(new Result("Total savings bytes", total_space_saved)
                {
                    Unit = UnitType.BytesBandwidth,
                    DecimalMode = DecimalModeType.Emit1
                });

                long percentage_total_space_saved = Utils.Convert<long>(volume["percentage-total-space-saved"], "percentage-total-space-saved");

                prtg.Results.Add(new Result("Total savings %", percentage_total_space_saved)
                {
                    Unit = UnitType.Percent,
                    DecimalMode = DecimalModeType.Emit1
                });


                // FileCount
                long files_total = Utils.Convert<long>(volume["files-total"], "files-total");
                long files_used = Utils.Convert<long>(volume["files-used"], "files-used");

                // The casts to float keep the fraction. With 1000 total and 250 used this gives
                // 75.0 instead of an integer result.
                float percent_files_free = (((float)files_total - (float)files_used) / (float)files_total) * 100;

                // Any value above 100 is reported as 100, so the channel never goes past 100
                // percent.
                prtg.Results.Add(new Result("Files free %", percent_files_free > 100 ? 100 : percent_files_free)
                {
                    Unit = UnitType.Percent,
                    DecimalMode = DecimalModeType.Emit1
                });

                // Unlike the percentage, this raw difference is not clamped.
                prtg.Results.Add(new Result("Files free", files_total - files_used)
                {
                    Unit = UnitType.Count,
                    DecimalMode = DecimalModeType.Emit1
                });

                // PysicalUsed
                long physical_used = Utils.Convert<long>(volume["physical-used"], "physical-used");

                // Uses the volume size read earlier. For example, a size of 1000 with 400
                // physically used gives 600 free.
                prtg.Results.Add(new Result("Physical bytes free", (size - physical_used))
                {
                    Unit = UnitType.BytesBandwidth,
                    DecimalMode = DecimalModeType.Emit1
                });

                long physical_used_percent = Utils.Convert<long>(volume["physical-used-percent"], "physical-used-percent");

                prtg.Results.Add(new Result("Physical bytes free %", (100 - physical_used_percent))
                {
                    Unit = UnitType.Percent,
                    DecimalMode = DecimalModeType.Emit1
                });

                // SizeAvailableForSnapshots
                long size_available_for_snapshots = Utils.Convert<long>(volume["size-available-for-snapshots"], "link_up_to_downs");
                prtg.Results.Add(new Result("Size free for snapshots", size_available_for_snapshots)
                {
                    Unit = UnitType.BytesBandwidth,
                    DecimalMode = DecimalModeType.Emit1
                });

                // Snapshots
                var snapshots = netapp_server.getVolumeSnapshots(volume["provenance-uuid"]);

                // The oldest and latest values are reported as returned, tagged with the seconds
                // unit and no decimal mode.
                long oldest = Utils.Convert<long>(snapshots["oldest"], "oldest");

                prtg.Results.Add(new Result("Oldest snapshot", oldest)
                {
                    Unit = UnitType.TimeSeconds
                });

                long latest = Utils.Convert<long>(snapshots["latest"], "latest");
                prtg.Results.Add(new Result("Latest snapshot", latest)
                {
                    Unit = UnitType.TimeSeconds
                });

                long total_bytes = Utils.Convert<long>(snapshots["total_bytes"], "total_bytes");
                prtg.Results.Add(new Result("Snapshot Total bytes", total_bytes)
                {
                    Unit = UnitType.BytesBandwidth,
                    DecimalMode = DecimalModeType.Emit1
                });

                long count_snapshots = Utils.Convert<long>(snapshots["count_snapshots"], "count_snapshots");
                prtg.Results.Add(new Result("Snapshots #", count_snapshots)
                {
                    Unit = UnitType.Count
                });

                long busy_snapshots = Utils.Convert<long>(snapshots["busy"], "busy_snapshots");
                prtg.Results.Add(new Result("Busy snapshots %", busy_snapshots)
                {
                    Unit = UnitType.Percent,
                    DecimalMode = DecimalModeType.Emit1
                });

                // Concatenating with an empty string calls ToString on the Prtg object, so the
                // whole result is written in one line. The catch blocks use the same pattern.
                Console.WriteLine(prtg + "");

            } catch (TimeoutException e) {
                // Timeouts are not logged. The message is appended straight after "Timeout", with
                // no separator.
                Console.WriteLine(new Prtg("Timeout" + e.Message, true) + "");
            } catch (NetApp.Manage.NaAuthException e)
            {
                log.Error(string.Format("Auth Error Exception: {0}", e.Message));
                if (e.InnerException != null)
                {
                    log.Error(string.Format("Auth Error Exception Inner Exception: {0}", e.InnerException.Message));
                }
                // A fixed authentication message from Utils goes to the output, while the
                // exception text goes only to the log.
                Console.WriteLine(new Prtg(Utils.ExceptionAuthenticationError, true) + "");
            }
            catch (NetApp.Manage.NaApiFailedException e)
            {
                log.Error(string.Format("API Failed Exception: {0}", e.Message));
                if (e.InnerException != null)
                {
                    log.Error(string.Format("API Failed Exception Inner Exception: {0}", e.InnerException.Message));
                }
                // Unlike the other handlers, the API failure puts the exception message into the
                // output as well.
                Console.WriteLine(new Prtg("API Error : " + e.Message, true) + "");
            }
            catch (NetApp.Manage.NaProtocolException e)
            {
                log.Error(string.Format("Protocol Error Exception: {0}", e.Message));
                if (e.InnerException != null)
                {
                    log.Error(string.Format("Protocol Error Exception Inner Exception: {0}", e.InnerException.Message));
                }
                Console.WriteLine(new Prtg("Protocol Error", true) + "");
            }
            catch (Exception e) {
                log.Error(string.Format("Error Exception: {0}", e.Message));
                if (e.InnerException != null)
                {
                    log.Error(string.Format("Error Exception Inner Exception: {0}", e.InnerException.Message));
                }
                Console.WriteLine(new Prtg("Error", true) + "");
            }

            // Under a debugger, this waits for Enter, so the console output can be read before the
            // process exits.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Console.ReadLine();
            }
        }

    }
}
