// Example program of the DicomUtils library: loads its config with Utils.LoadConfig, sends one C-ECHO through Client
// and prints the response time as a PRTG document (errors as Utils.HandleException words them).
using System;
using Dicom.Network;
using Lordalix.Config;
using Lordalix.Xml;

namespace DicomUtils.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            Config config = Config.Instance;
            Logger log = null;
            try
            {
                Utils.LoadConfig(ref config, args);
                log = Utils.CreateLogger(config);
                // The DICOM library's own log lines (prefixed by Client) go to the same sensor log.
                Dicom.Log.LogManager.SetImplementation(new LogManager(log));
                IClient client = Client.Create(config);
                client.Send(new DicomCEchoRequest());
                Prtg prtg = new Prtg("OK");
                prtg.Results.Add(new Result("Echo Response Time", client.ResponseTime.TotalMilliseconds) { Unit = UnitType.TimeResponse, DecimalMode = DecimalModeType.All });
                Console.WriteLine(prtg);
            }
            catch (Exception e)
            {
                Console.WriteLine(new Prtg(Utils.HandleException(e, log), true));
            }
        }
    }
}
