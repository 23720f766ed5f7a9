/*
 * Runs a DICOM C-FIND query against a configured server and prints timing figures as a Prtg
 * result. Main registers the settings, parses the arguments and builds a patient, study or series
 * query from the Type setting. It attaches a response callback that writes into locals shared with
 * Main: the send timestamp, the last arrival time, the per-entry gaps and a count. After sending,
 * it reports the minimum, average and maximum gap, the total time until the success status, and
 * the number of entries. Any failure prints a single error result instead and returns.
 */
using System;
using Lordalix.Config;
using System.Diagnostics;
using Lordalix.Xml;
using Dicom.Network;
using Dicom;
using Dicom.IO.Buffer;
using Dicom.Imaging;
using System.Collections.Generic;
using System.Linq;

namespace Lordalix
{
    class Program
    {
        static void Main(string[] args)
        {
            Prtg output;
            // Items are added to this shared instance before parseArguments runs, so the parser
            // knows every setting it must accept.
            Config.Config config = Config.Config.Instance;

            // Stays 0 if no Success status ever arrives.
            double response = 0;

            // Incremented together with each addition to spaces, so it always equals spaces.Count.
            long count = 0;

            // Holds the send moment as DateTime.ToBinary, and the callback turns it back with
            // FromBinary.
            long time = 0;

            long lastEntryTime = 0;

            List<double> spaces = new List<double>();

            config.Items.Add(new ConfigItem("Host", "host", "The host address of the server", true));
            config.Items.Add(new ConfigItem("CallingAE", "callingAE", "Calling AET of DICOM SCU", true));
            config.Items.Add(new ConfigItem("CalledAE", "calledAE", "Called AET of DICOM SCP", true));

            var port = new ConfigItemInteger("Port", "port", "The port of the server", 443);
            port.Minimum = 1;
            // 32767 * 2 + 1 gives 65535, the highest TCP port.
            port.Maximum = (Int16.MaxValue * 2) + 1;
            config.Items.Add(port);
            config.Items.Add(new ConfigItem("Type", "type", "Find Type", "SU"));
            config.Items.Add(new ConfigItem("Modality", "modal", "Search Modality", "*"));
            config.Items.Add(new ConfigItem("Key", "key", "Search Parameter", "*"));
            config.Items.Add(new ConfigItemInteger("Timeout", "timeout", "Timeout limit", 60));

            string error;

            // On a parse failure, one error result is printed and nothing is sent.
            if (!config.parseArguments(args, out error))
            {
                output = new Prtg("error " + error, true);

                Console.WriteLine(output);
            }
            else
            {
                string host = config["Host"] as string;
                string callingAET = config["CallingAE"] as string;
                string calledAET = config["CalledAE"] as string;
                string key = config["Key"] as string;
                string type = config["Type"] as string;
                string modal = config["Modality"] as string;
                int portNumber = (int)config["port"];
                int timeout = (int)config["Timeout"];

                DicomClient client = new DicomClient();

                client.NegotiateAsyncOps(0, 0);

                DicomCFindRequest request = null;

                // Recognised values are PT, SU and SE; any other value falls back to the same
                // patient query as PT.
                switch (type)
                {
                    case "PT":

                        request = DicomCFindRequest.CreatePatientQuery(key);

                        break;

                    case "SU":

                        // Only the modality and key are filled in; the other criteria are left
                        // null.
                        request = DicomCFindRequest.CreateStudyQuery(null, null, null, null, null, modal, key);

                        break;

                    case "SE":

                        request = DicomCFindRequest.CreateSeriesQuery(key, modal);

                        break;
                    default:

                        request = DicomCFindRequest.CreatePatientQuery(key);

                        break;
                }

                // Runs for each response: the Success status closes the query and sets the total
                // time, a Pending status with a dataset counts as one entry, and any other status
                // is ignored.
                request.OnResponseReceived = delegate (DicomCFindRequest dcq, DicomCFindResponse dcr)
                {

                    if (dcr.Status.Equals(DicomStatus.Success))
                    {

                        // For example, sending at T and receiving Success at T plus 250 ms gives
                        // 250.
                        response = (DateTime.Now.Subtract(DateTime.FromBinary(time)).TotalMilliseconds);
                    }
                    else if (dcr.HasDataset && dcr.Status.Equals(DicomStatus.Pending))
                    {
                        // A lastEntryTime of 0 marks that no entry has arrived yet. The first entry is
                        // timed from the moment of sending, and lastEntryTime then records its arrival.
                        if (lastEntryTime == 0)
                        {
                            var span = DateTime.Now.Subtract(DateTime.FromBinary(time));
                            spaces.Add(span.TotalMilliseconds);
                            lastEntryTime = DateTime.Now.ToBinary();                            
                            count++;

                        }
                        else
                        {
                            // Later entries are measured from the previous entry's arrival. For
                            // example, entries arriving at 50, 70 and 90 ms after sending give 50,
                            // 20 and 20.
                            var span = DateTime.Now.Subtract(DateTime.FromBinary(lastEntryTime));
                            spaces.Add(span.TotalMilliseconds);
                            lastEntryTime = DateTime.Now.ToBinary();
                            count++;

                        }

                    }

                };

                try
                {
                    client.AddRequest(request);

                    // Taken after queuing but before Send, so the total time and the first gap
                    // include connecting and association.
                    time = DateTime.Now.ToBinary();

                    client.Send(host, portNumber, false, callingAET, calledAET);

                    // An empty list would make Min, Average and Max throw later; this exception is
                    // caught by the final handler and printed as an error.
                    if (spaces.Count == 0) throw new Exception("No Response form Server");

                    // The timeout is set in seconds, so the default of 60 becomes 60000 ms.
                    if (!client.WaitForAssociation(timeout * 1000))
                    {
                        throw new TimeoutException();
                    }
                }
                catch (DicomNetworkException ex)
                {
                    // Each handler prints a prefix naming the kind of failure and returns without
                    // any timing results.
                    output = new Prtg("DicomNetwork error " + ex.Message, true);

                    Console.WriteLine(output.ToString());
                    return;
                }
                catch (DicomException ex)
                {
                    output = new Prtg("Dicom error " + ex.Message, true);

                    Console.WriteLine(output.ToString());
                    return;
                }
                catch (TimeoutException ex)
                {
                    output = new Prtg("Timeout " + ex.Message, true);

                    Console.WriteLine(output.ToString());
                    return;
                }

                catch (SystemException ex)
                {
                    output = new Prtg("error " + ex.Message, true);

                    Console.WriteLine(output.ToString());
                    return;
                }
                catch (Exception ex)
                {
                    output = new Prtg("error " + ex.Message, true);

                    Console.WriteLine(output.ToString());
                    return;
                }

                // Reached only when no exception was thrown, so spaces holds at least one gap.
                output = new Prtg("OK");

                // The gap values are in milliseconds, taken from TotalMilliseconds.
                output.Results.Add(new Result("Entry Time Min ", spaces.Min()) { Unit = UnitType.TimeResponse, ValueLookup = "", DecimalMode = DecimalModeType.Auto });
                output.Results.Add(new Result("Entry Time Avg", spaces.Average()) { Unit = UnitType.TimeResponse, ValueLookup = "", DecimalMode = DecimalModeType.Auto });
                output.Results.Add(new Result("Entry Time Max", spaces.Max()) { Unit = UnitType.TimeResponse, ValueLookup = "", DecimalMode = DecimalModeType.Auto });
                output.Results.Add(new Result("Total Time", response) { Unit = UnitType.TimeResponse, ValueLookup = "", DecimalMode = DecimalModeType.Auto });
                // Counts the pending entries that carried a dataset, not the final Success
                // response.
                output.Results.Add(new Result("Total", count) { Unit = UnitType.Count, ValueLookup = "", DecimalMode = DecimalModeType.Auto });

                Console.WriteLine(output);
            }
        }
    }
}
