/*
 * Runs a one-shot HL7 response-time check: it reads the connection and message settings from the
 * command-line arguments, builds an HL7 v2.5 message with an MSH header, sends it over MLLP a
 * configured number of times, and checks that each reply is an ACK. Each round trip is timed in
 * milliseconds. On success it writes a Prtg result with the minimum, maximum and average time. On
 * any handled failure it writes a single Prtg error and stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Lordalix.Xml;
using NHapi.Base.Util;
using NHapi.Base.Parser;
using NHapi.Base.Model;
using NHapi.Base;
using NHapiTools.Base.Net;
using Lordalix.Config;

namespace Lordalix
{
    class Program
    {
        /// <summary>
        /// Items must be registered on the shared Config instance before parseArguments runs, and
        /// values are read back by name only after parsing succeeds.
        /// </summary>
        static void Main(string[] args)
        {
            Prtg prtg;
            Config.Config co = Config.Config.Instance;

            // Holds one entry per round trip that returned a reply, in whole milliseconds.
            List<long> responseTimes = new List<long>();
            long time_start=0; 
            long time_duration=0;

            IMessage message = null;

            co.Items.Add(new ConfigItem("Host", "host", "The host address of the server", true));
            co.Items.Add(new ConfigItem("SendingApp", "sendApp", "Sending Application", true));
            co.Items.Add(new ConfigItem("SendingFac", "sendFac", "Sending Facility", true));
            co.Items.Add(new ConfigItem("RecivingApp", "recvApp", "Reciving Application", true));
            co.Items.Add(new ConfigItem("RecivingFac", "recvFac", "Reciving Facility", true));
            // The minimum of 1 makes the loop run at least once, which the Min, Max and Average
            // calls at the end depend on.
            co.Items.Add(new ConfigItemInteger("Count", "count", "Count of HL7 requests PRTG will send to the device during an interval.", 10) { Minimum = 1 });
            co.Items.Add(new ConfigItemInteger("Delay", "delay", "Time in milliseconds PRTG has to wait between two HL7 requests", 100));
            co.Items.Add(new ConfigItem("Type", "type", "HL7 message Type", "ADT"));
            co.Items.Add(new ConfigItem("Message", "message", "message verion ", "A01"));
            co.Items.Add(new ConfigItem("PID", "pid", "HL7 processing id", "D"));
            co.Items.Add(new ConfigItemInteger("Port", "port", "The port of the server", 2575) { Minimum = 1, Maximum = 65535 });
            // The value is in seconds and is multiplied by 1000 when the client is created.
            co.Items.Add(new ConfigItemInteger("Timeout", "timeout", "Timeout limit", 60));

            string error;
            // If parsing fails, the error is reported in the Prtg format and the program exits
            // before any connection is opened.
            if (!co.parseArguments(args, out error))
            {
                prtg = new Prtg("error " + error, true);
                Console.WriteLine(prtg);
                return;
            }

            string host = co["Host"] as string;

            string sendingApp = co["SendingApp"] as string;
            string sendingFac = co["SendingFac"] as string;
            string recvApp = co["RecivingApp"] as string;
            string recvFac = co["RecivingFac"] as string;

            int count = (int)co["count"];
            int delay = (int)co["delay"];
            string hl7type = co["type"] as string;
            string triggerEvent = co["message"] as string;
            string processingId = co["pid"] as string;
            int port = (int)co["port"];
            int timeout = (int)co["Timeout"];
            SimpleMLLPClient client = null;
     
            try
            {
                //create parser
                PipeParser parser = new PipeParser();
                
                // Type and trigger event are joined with "_" into the NHapi class name, e.g. "ADT" and
                // "A01" give ADT_A01, so an extra separator in the trigger event would name a structure
                // that does not exist.
                if(triggerEvent.Contains("-") || triggerEvent.Contains("_"))
                { 
                    // Returning inside the try still runs the finally block, but the client is
                    // still null there, so nothing is disposed.
                    prtg = new Prtg("Input error: " + triggerEvent + " should be like this: A01", true);
                    Console.WriteLine(prtg.ToString());
                    return;
                }

                //set MSH Message Structure ID
                string messageStructure = hl7type + "_" + triggerEvent;
                //get data type
                string type = "NHapi.Model.V25.Message." + messageStructure + ", NHapi.Model.V25";

                // For example, "ADT" and "A01" resolve "NHapi.Model.V25.Message.ADT_A01,
                // NHapi.Model.V25". An unknown combination makes Type.GetType return null, and the
                // ArgumentNullException from CreateInstance is reported by the SystemException
                // handler.
                Type myType = Type.GetType(type);
                IMessage hl7message = (IMessage)Activator.CreateInstance(myType);
                //create terser insatnce
                Terser terser = new Terser(hl7message);

                //get pointer of MSH segment
                ISegment msh = terser.getSegment("MSH");
                                           
                // MSH-1 carries the field separator and MSH-2 the encoding characters: component,
                // repetition, escape and subcomponent separators.
                terser.Set("/MSH-1", "|");
                terser.Set("/MSH-2", "^~\\&");
                terser.Set("/MSH-3", sendingApp);
                terser.Set("/MSH-4", sendingFac);
                terser.Set("/MSH-5", recvApp);
                terser.Set("/MSH-6", recvFac);
                // The local send time is given to the minute and set once, so every send in the
                // loop carries the same timestamp.
                terser.Set("/MSH-7", DateTime.Now.ToString("yyyyMMddHHmm"));
                terser.Set("/MSH-9", messageStructure);
                terser.Set("/MSH-11", processingId);
                // This must match the V25 model assembly that the message type was loaded from.
                terser.Set("/MSH-12", "2.5");



                // create MLLP client; the timeout (seconds) limits each send and each wait for a reply
                client = new SimpleMLLPClient(host, port, Encoding.UTF8, timeout * 1000);

                // The same message object is sent on every pass, and only the reply is replaced
                // each time.
                for (int i = 0; i < count; i++)
                {
                    time_start = DateTime.Now.ToBinary();

                    // send message          
                    message = client.SendHL7Message(hl7message);

                    // The elapsed time covers the send and the wait for the reply, and the cast
                    // drops the fraction, so 12.7 ms is stored as 12.
                    time_duration = (long)DateTime.Now.Subtract(DateTime.FromBinary(time_start)).TotalMilliseconds;
 
                    responseTimes.Add(time_duration);

                    //set type of response
                    string type_response = "NHapi.Model.V" + message.Version.Remove(message.Version.IndexOf('.'), 1) +
                        ".Message.ACK, NHapi.Model.V" + message.Version.Remove(message.Version.IndexOf('.'), 1);

                    // The dot is removed from the reply's version to name the model assembly, so
                    // "2.5" becomes "NHapi.Model.V25.Message.ACK, NHapi.Model.V25".
                    Type ackType = Type.GetType(type_response);
                    IMessage ackmsg = (IMessage)Activator.CreateInstance(ackType);
                    Terser replyTerser = new Terser(message);

                    //get pointer of MSH segment
                    ISegment msh_seg = replyTerser.getSegment("MSH");

                    // The first component of MSH-9 in the reply must be exactly "ACK". Anything
                    // else raises an HL7Exception, which ends the whole run as an HL7 error.
                    if (!Terser.Get(msh_seg, 9, 0, 1, 1).Equals("ACK"))
                        throw new HL7Exception("Not acknowledged");

                    // The pause also follows the last request, so a run takes at least count ×
                    // delay milliseconds.
                    Thread.Sleep(delay);
                }
            }
            catch (HL7Exception e)
            {
                // The more specific handlers come before the SystemException handler, because
                // TimeoutException and SocketException derive from it and would otherwise never be
                // reached.
                prtg = new Prtg("HL7 Error " + e.Message, true);
                Console.WriteLine(prtg.ToString());
                return;
            }
            catch (System.TimeoutException e)
            {
                prtg = new Prtg("Timeout " + e.Message, true);
                Console.WriteLine(prtg.ToString());
                return;
            }
            catch (System.Net.Sockets.SocketException e)
            {
                prtg = new Prtg("Error " + e.Message, true);
                Console.WriteLine(prtg.ToString());
                return;
            }
            catch (SystemException e)
            {
                // This catches the remaining system errors, such as a failed type lookup or a
                // missing reply field, and reports them with the same generic prefix as socket
                // errors.
                prtg = new Prtg("Error " + e.Message, true);
                Console.WriteLine(prtg.ToString());
                return;
            }
            finally
            {
                // The connection is closed on every way out, errors included.
                if (client != null)
                    client.Dispose();
            }
            //HL7 Success

            prtg = new Prtg("OK");
           
            //remove first slow result
            if (responseTimes.Count > 1)
                responseTimes.RemoveAt(0);

            // Min, Max and Average need at least one value; count is at least 1, so the list holds
            // one here.
            prtg.Results.Add(new Result("MSH Response Min", responseTimes.Min()) { Unit = UnitType.TimeResponse, ValueLookup = "", DecimalMode = DecimalModeType.all });
            // Max uses the same list as Min, after the first entry has been removed.
            prtg.Results.Add(new Result("MSH Response Max", responseTimes.Max()) { Unit = UnitType.TimeResponse, ValueLookup = "", DecimalMode = DecimalModeType.all });
            // Average returns a double, so this value can have a fraction even though each stored
            // time is whole. For example, 10 and 13 ms give 11.5.
            prtg.Results.Add(new Result("MSH Response Avg", responseTimes.Average()) { Unit = UnitType.TimeResponse, ValueLookup = "", DecimalMode = DecimalModeType.all });

            // Only one Prtg result is printed per run: either this success result or one of the
            // error results above.
            Console.WriteLine(prtg.ToString());

            return;
        }
    }
}
