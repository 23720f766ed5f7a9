/*
 * Runs one DICOM Modality Worklist C-FIND query against a configured server and prints a sensor
 * result to the console. Main registers its settings on the shared Config instance, parses the
 * arguments, builds a worklist query whose filter slot depends on the chosen field, and sends it
 * within a timeout. A response callback records the interval since the previous response and
 * counts entries per distinct station. Those counts become one channel per entry, followed by min,
 * average and max response times and a total. Network, Dicom, timeout and system exceptions are
 * caught and printed as error results.
 */
using Dicom;
using Dicom.Network;
using Lordalix.Config;
using Lordalix.Xml;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lordalix
{
    class Program
    {

        static void Main(string[] args)
        {
            Prtg result;
            Lordalix.Config.Config config = Lordalix.Config.Config.Instance;

            // Distinct worklist entries with per-entry counts. resps holds response intervals in
            // milliseconds, and time and lastEntryTime hold DateTime binary stamps.
            List<DicomMwlSensor.MWLEntry> modalities = new List<DicomMwlSensor.MWLEntry>();
            List<double> resps = new List<double>();
            long time = 0;
            // Zero means no response carrying a dataset has arrived yet, so the first interval is
            // measured from the send stamp in time.
            long lastEntryTime = 0;
            int count = 0;

            //Define Connection parameter
            config.Items.Add(new ConfigItem("Host", "host", "The host address of the server", true));
            config.Items.Add(new ConfigItem("CallingAE", "callingAE", "Calling AET of DICOM SCU", true));
            config.Items.Add(new ConfigItem("CalledAE", "calledAE", "Called AET of DICOM SCP", true));
            // Port defaults to 443 and must stay within 1 to 65535.
            config.Items.Add(new ConfigItemInteger("Port", "port", "The port of the server", 443) { Minimum = 1, Maximum = 65535 });
            // The filter field defaults to AET; the same codes are reused for DisplayF below.
            config.Items.Add(new ConfigItem("FilterF", "filter", "DICOM field for MWL query", "AET"));
            config.Items.Add(new ConfigItem("FilterV", "value", "Filter value for MWL query", string.Empty));
            config.Items.Add(new ConfigItem("DisplayF", "display", "DICOM field for channel description", ""));
            // Timeout is in seconds and is multiplied by 1000 before WaitForAssociation.
            config.Items.Add(new ConfigItemInteger("Timeout","timeout","Timeout limit",60));

            //Validate Input
            if (!config.parseArguments(args, out string err))
            {
                // Invalid arguments print an error result and return before any network work is
                // done.
                result = new Prtg("error " + err, true);
                Console.WriteLine(result);
                return;
            }

            string host = config["Host"] as string;
            string callingAET = config["CallingAE"] as string;
            string calledAET = config["CalledAE"] as string;
            string dicomfilterField = config["FilterF"] as string;
            string filterValue = config["FilterV"] as string;
            string dicomDisplayField = config["DisplayF"] as string;
            int port = (int)config["port"];
            int timeout = (int)config["Timeout"];

            DicomClient client = new DicomClient();
            DicomCFindRequest cFindRequest = null;

            //Setup request with selected filter field
            switch (dicomfilterField)
            {
                // Each code places filterValue in a different argument of CreateWorklistQuery: the
                // third for AET, the fifth for MOD and the fourth for NAM. An unknown code, such
                // as XYZ, uses the same slot as AET.
                case "AET":
                    cFindRequest = DicomCFindRequest.CreateWorklistQuery(null, null, filterValue, null, null, null);
                    break;
                case "MOD":
                    cFindRequest = DicomCFindRequest.CreateWorklistQuery(null, null, null, null, filterValue, null);
                    break;
                case "NAM":
                    cFindRequest = DicomCFindRequest.CreateWorklistQuery(null, null, null, filterValue, null, null);
                    break;
                default:
                    cFindRequest = DicomCFindRequest.CreateWorklistQuery(null, null, filterValue, null, null, null);
                    break;
            }

            //Setup Response evaluation as we have some data to evaluate here
            cFindRequest.OnResponseReceived = (DicomCFindRequest rq, DicomCFindResponse rp) =>
            {
                // Each response that has a dataset carries one worklist item, and only these
                // responses add an interval to resps.
                if (rp.HasDataset)
                {
                    //DICOM WLM has only 1 items list entry with all the information
                    if (lastEntryTime == 0)
                    {
                        // Example: if the query is sent at t0 and the first item arrives 40 ms
                        // later, 40 is stored. If the next item arrives 15 ms after that,
                        // lastEntryTime makes the next value 15.
                        TimeSpan span = DateTime.Now.Subtract(DateTime.FromBinary(time));
                        resps.Add(span.TotalMilliseconds);
                        lastEntryTime = DateTime.Now.ToBinary();
                    }
                    else
                    {
                        TimeSpan span = DateTime.Now.Subtract(DateTime.FromBinary(lastEntryTime));
                        resps.Add(span.TotalMilliseconds);
                        lastEntryTime = DateTime.Now.ToBinary();
                    }
                    var items = rp.Dataset.Get<DicomSequence>(Dicom.DicomTag.ScheduledProcedureStepSequence, 0); //Normally only one for a item. shot 0 is item list

                    // Only the first item of the sequence is read, and absent tags become empty
                    // strings.
                    var modality = items.Items[0].Get<string>(Dicom.DicomTag.Modality, string.Empty);
                    var stationAE = items.Items[0].Get<string>(Dicom.DicomTag.ScheduledStationAETitle, string.Empty);
                    var stationName = items.Items[0].Get<string>(Dicom.DicomTag.ScheduledStationName, string.Empty);
                    DicomMwlSensor.MWLEntry entry = new DicomMwlSensor.MWLEntry(stationAE, stationName, modality);

                    //Count and save data
                    if (modalities.Contains(entry))
                    {
                        modalities.Find(x => x.Aet.Equals(stationAE)).Count++;
                        // count rises on both branches, so Total equals the number of dataset
                        // responses, not the number of distinct entries.
                        count++;
                    }
                    else
                    {
                        modalities.Add(entry);
                        count++;
                    }
                }
                else //Failure Response/Entry not in MWL
                {
                    // A response without a dataset carries the final status. Any status other than
                    // Success is turned into an exception, reported as a Dicom error.
                    if (!rp.Status.Equals(DicomStatus.Success))
                        throw new DicomException("Failed to get C-Find Response");
                }
            };

            try
            {
                //Send Request
                client.AddRequest(cFindRequest);
                // The stamp is taken just before Send, so the first interval starts here.
                time = DateTime.Now.ToBinary();
                client.Send(host, port, false, callingAET, calledAET);
                // Example: a Timeout of 60 waits 60000 ms. A false return is turned into a
                // TimeoutException, which is caught below.
                if (!client.WaitForAssociation(timeout*1000))
                    throw new TimeoutException();

                //Results
                if (resps.Count==0)
                {
                    // An empty resps means no item arrived. Returning here also keeps Min, Average
                    // and Max from running on an empty list, where they would throw.
                    result = new Prtg("No MWL entrys found");
                    result.Results.Add(new Result("Total", count) { Unit = UnitType.Count, ValueLookup = "" });
                    Console.WriteLine(result);
                    return;
                }

                result = new Prtg("OK");
                foreach (DicomMwlSensor.MWLEntry entry in modalities)
                {
                    // The channel name comes from the display code. NAM, any unknown code and the
                    // empty default all use entry.Name.
                    switch (dicomDisplayField)
                    {
                        case "AET":
                            result.Results.Add(new Result(entry.Aet, entry.Count) { Unit = UnitType.Count, ValueLookup = "" });
                            break;
                        case "MOD":
                            result.Results.Add(new Result(entry.Type, entry.Count) { Unit = UnitType.Count, ValueLookup = "" });
                            break;
                        case "NAM":
                            result.Results.Add(new Result(entry.Name, entry.Count) { Unit = UnitType.Count, ValueLookup = "" });
                            break;
                        default:
                            result.Results.Add(new Result(entry.Name, entry.Count) { Unit = UnitType.Count, ValueLookup = "" });
                            break;
                    }
                }

                // The three response channels are in milliseconds, taken from the intervals
                // collected in resps.
                result.Results.Add(new Result("Result Response Min", resps.Min()) { Unit = UnitType.TimeResponse, ValueLookup = "", DecimalMode=DecimalModeType.Decimals});
                result.Results.Add(new Result("Result Response Avg", resps.Average()) { Unit = UnitType.TimeResponse, ValueLookup = "", DecimalMode = DecimalModeType.Decimals });
                result.Results.Add(new Result("Result Response Max", resps.Max()) { Unit = UnitType.TimeResponse, ValueLookup = "", DecimalMode = DecimalModeType.Decimals });
                // Total is added last, after the per-entry and timing channels.
                result.Results.Add(new Result("Total", count) { Unit = UnitType.Count, ValueLookup = "" });
                Console.WriteLine(result);
            }
            catch (DicomNetworkException ex)
            {
                // Network failures are reported first, ahead of the general Dicom catch.
                result = new Prtg("DicomNetwork error " + ex.Message, true);
                Console.WriteLine(result);
            }
            catch (DicomException ex)
            {
                // This branch also receives the exception thrown by the callback on a non-Success
                // final status.
                result = new Prtg("Dicom error " + ex.Message, true);
                Console.WriteLine(result);
            }
            catch (System.TimeoutException ex)
            {
                // Reached when the association does not finish within the configured timeout.
                result = new Prtg("Timeout " + ex.Message, true);
                Console.WriteLine(result);
            }
            catch (SystemException ex)
            {
                // Any remaining SystemException is printed as a generic error result, so the
                // sensor always writes some output for these cases.
                result = new Prtg("error " + ex.Message, true);
                Console.WriteLine(result);
            }
        }
    }
}
