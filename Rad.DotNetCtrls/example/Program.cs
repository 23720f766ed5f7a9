// Example host of Rad.DotNetCtrls: does what the native host program does. Without arguments it
// shows a form with the three controls (Windows only: they host WPF views). With
// "hl7 HOST PORT" it sends an HL7 report message and prints the result (runs under Mono).
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Rad.DotNetCtrls;

namespace Rad.DotNetCtrls.Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "hl7")
            {
                return SendReport(args[1], int.Parse(args[2]));
            }
            ShowControls();
            return 0;
        }

        private static int SendReport(string host, int port)
        {
            RadHL7Message message = new RadHL7Message
            {
                SendingApplication = "RAD DOTNETCTRLS",
                User = new RadUser { DUZ = "1001", Name = "RADIOLOGIST,ONE", Type = "R", VIXSiteId = "500", SiteName = "TEST SITE" },
                Patient = new RadPatient { DFN = "100", Name = "PATIENT,TEST", SSN = "000001234" },
                Case = new RadCase { Id = "141", CPT = "71020", Procedure = "CHEST 2 VIEWS", ExamPtr = "6849597.8966-1" },
                Report = new RadReport
                {
                    Report = "Heart size is normal.\nLungs are clear.",
                    Impression = "No acute disease.",
                    DiagnosticCode = new[] { "1" },
                    Status = "V",
                    IsDevlopment = true
                }
            };
            RadHL7Result result;
            message.Send(host, port, out result);
            Console.WriteLine("Success: " + result.Success);
            Console.WriteLine("Message: " + result.Message);
            return result.Success ? 0 : 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowControls()
        {
            Application.EnableVisualStyles();
            Application.Run(new HostForm());
        }
    }
}
