/*
 * Measures DICOM C-ECHO round-trip times against a configured SCP and prints the minimum, average
 * and maximum in milliseconds as PRTG sensor output. Settings are registered first, then parsed
 * from the command line. One request object is queued and sent repeatedly, with a pause between
 * sends. Its response callback reads a timestamp shared with the send loop and appends each
 * elapsed time to the echos list. Any network, DICOM, timeout or system failure prints a PRTG
 * error instead of statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dicom;
using Lordalix.Config;
using Lordalix.Xml;
using Dicom.Network;

namespace Lordalix {
    class Program {

        static void Main(string[] args) {
            Config.Config config = Config.Config.Instance;
            List<double> echos = new List<double>();

            config.Items.Add(new ConfigItem("Host", "host", "The host address of the server", true));
            config.Items.Add(new ConfigItem("CallingAE", "callingAE", "Calling AET of DICOM SCU", true));
            config.Items.Add(new ConfigItem("CalledAE", "calledAE", "Called AET of DICOM SCP", true));
            // Minimum 1 keeps at least one echo after the warm-up echo is removed at the end.
            config.Items.Add(new ConfigItemInteger("Count", "count", "Count of ECHO requests PRTG will send to the device during an interval.", 10) { Minimum = 1 });
            config.Items.Add(new ConfigItemInteger("Delay", "delay", "Time in milliseconds PRTG has to wait between two Echo requests", 100));
            config.Items.Add(new ConfigItemInteger("Port", "port", "The port of the server", 443) { Minimum = 1, Maximum = 65535 });
            // Timeout is in seconds: it is multiplied by 1000 before WaitForAssociation, so the
            // default 60 waits 60000 ms.
            config.Items.Add(new ConfigItemInteger("Timeout", "timeout", "Timeout limit", 60));

            string errMsg;
            // On a parse failure the message is printed in PRTG error form and Main returns before
            // any network call.
            if (!config.parseArguments(args, out errMsg)) {
                Console.WriteLine(new Prtg("error " + errMsg, true));
                return;
            }

            string host = config["Host"] as string;
            string callingAE = config["CallingAE"] as string;
            string calledAE = config["CalledAE"] as string;
            int count = (int)config["count"];
            int delay = (int)config["delay"];
            int port = (int)config["port"];
            int timeout= (int)config["Timeout"];

            DicomClient dClient = new DicomClient();
            dClient.NegotiateAsyncOps(0,0);


            // Holds the send moment as a DateTime binary; the callback subtracts it from the
            // current time, so each duration is measured from the most recent assignment.
            long time = 0;
            DicomCEchoRequest req = new DicomCEchoRequest();
            req.OnResponseReceived = (DicomCEchoRequest dcq, DicomCEchoResponse dcr) => {
                TimeSpan duration = (DateTime.Now.Subtract(DateTime.FromBinary(time)));
                echos.Add(duration.TotalMilliseconds);
            };

            try {
                // i runs from 0 to count inclusive, so a count of 10 gives 11 sends, and the same
                // request object is queued each time.
                for (int i = 0; i <= count; ++i) {
                    dClient.AddRequest(req);
                    // The timestamp is taken after AddRequest and just before Send, so queuing
                    // time is not counted in the echo duration.
                    time = DateTime.Now.ToBinary();
                    dClient.Send(host, port, false, callingAE, calledAE);
                    Thread.Sleep(delay);
                }

                // A false result is turned into a TimeoutException so that it is reported through
                // the timeout handler below.
                if (!dClient.WaitForAssociation(timeout*1000))
                    throw new TimeoutException();


            }
            catch (DicomNetworkException e) {
                Console.WriteLine(new Prtg("DicomNetwork error " + e.Message, true));
                return;
            }
            catch (DicomException e) {
                Console.WriteLine(new Prtg("Dicom error " + e.Message, true));
                return;
            }
            catch (TimeoutException e) {
                Console.WriteLine(new Prtg("Timeout " + e.Message, true));
                return;
            }
            catch (SystemException e) {
                Console.WriteLine(new Prtg("error " + e.Message, true));
                return;
            }

            Prtg result = new Prtg("OK");
            // The loop runs count+1 times, so the first echo is dropped as warm-up; with count 10,
            // eleven echoes are sent and ten are reported. Count is at least 1, and each Send
            // returns only after its response, so at least one echo remains.
            echos.RemoveAt(0);
            // The statistics cover only the echoes left after the warm-up removal; all decimals
            // are kept in the reported milliseconds.
            result.Results.Add(new Result("Echo Response Min", echos.Min()) { Unit = UnitType.TimeMilliseconds, ValueLookup = "", DecimalMode = DecimalModeType.All });
            result.Results.Add(new Result("Echo Response Avg", echos.Average()) { Unit = UnitType.TimeMilliseconds, ValueLookup = "", DecimalMode = DecimalModeType.All });
            result.Results.Add(new Result("Echo Response Max", echos.Max()) { Unit = UnitType.TimeMilliseconds, ValueLookup = "", DecimalMode = DecimalModeType.All });
            Console.WriteLine(result.ToString());
        }
    }

}
