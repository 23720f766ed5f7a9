using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Net.NetworkInformation;
using System.Threading;
using Microsoft.VisualBasic.ApplicationServices;
using Microsoft.VisualBasic.CompilerServices;
using CustomSensors;

namespace PingJitter
{
    [GeneratedCode("MyTemplate", "11.0.0.0")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal sealed class ConsoleApp : ConsoleApplicationBase
    {
        public ConsoleApp()
        {
        }
    }
}

namespace PingJitter
{
    [StandardModule]
    internal sealed class ProgramMain
    {
        private static PingMonitor m_Pinger;
        private static DebugWriter theDebug = new DebugWriter();
        private static string host = string.Empty;
        private static int n = 5;
        private static double Total = 0.0;
        private static int replyCount = 0;
        private static List<double> jitterValues = new List<double>();
        private static double previousTrip = -1.0;
        private static int nDrops = 0;
        private static AutoResetEvent autoEvent = new AutoResetEvent(false);
        private static int maxTimeout = 60;
        private static DateTime scriptStartTime = DateTime.Now;
        private static bool debug = false;

        [STAThread]
        public static void Run()
        {
            try
            {
                GetArguments();
                CallPinger();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                Globals.HandleError(ex, theDebug, false);
                ProjectData.ClearProjectError();
            }
        }

        private static void GetArguments()
        {
            ReadOnlyCollection<string> commandLineArgs = My.MyProject.Application.CommandLineArgs;
            Globals.CheckPipe(ref commandLineArgs, theDebug);
            if (commandLineArgs == null || commandLineArgs.Count == 0)
            {
                ShowHelp();
            }
            host = commandLineArgs[0];
            foreach (string item in commandLineArgs)
            {
                if (Operators.CompareString(item, StringResolver.ResolveString(113761613), TextCompare: false) == 0)
                {
                    debug = true;
                }
                if (item.Length > 3)
                {
                    string prefix = item.Substring(0, 3);
                    if (Operators.CompareString(prefix, StringResolver.ResolveString(113761604), TextCompare: false) == 0 || Operators.CompareString(prefix, StringResolver.ResolveString(113761630), TextCompare: false) == 0)
                    {
                        if (Versioned.IsNumeric(item.Substring(3)))
                        {
                            n = Conversions.ToInteger(item.Substring(3));
                        }
                    }
                }
                if (item.Length > 4)
                {
                    string longPrefix = item.Substring(0, 4);
                    if (Operators.CompareString(longPrefix, StringResolver.ResolveString(113761640), TextCompare: false) == 0 || Operators.CompareString(longPrefix, StringResolver.ResolveString(113761637), TextCompare: false) == 0)
                    {
                        if (Versioned.IsNumeric(item.Substring(4)))
                        {
                            maxTimeout = Conversions.ToInteger(item.Substring(4));
                        }
                    }
                }
            }
            theDebug.Init(commandLineArgs, new string[0], true);
            EnforceMininumMeasures();
        }

        private static void EnforceMininumMeasures()
        {
            if (n < 5)
            {
                n = 5;
            }
        }

        private static void CallPinger()
        {
            m_Pinger = new PingMonitor(host, Globals.RunByService());
            m_Pinger.AddResultHandler(new PingMonitor.ResultHandler(ProcessSuccessPingfromCaller));
            m_Pinger.AddErrorHandler(new PingMonitor.ErrorHandler(ProcessFailurePingfromCaller));
            m_Pinger.StartPing(-1.0);
            autoEvent.WaitOne();
        }

        private static void ProcessFailurePingfromCaller(string errorMessage)
        {
            Globals.HandleError(errorMessage, theDebug, exitIfManaged: false, ExitResult: false);
            autoEvent.Set();
        }

        private static void ProcessSuccessPingfromCaller(double jitter, double latency, bool success)
        {
            previousTrip = latency;
            if (success)
            {
                jitterValues.Add(jitter);
                Total += jitter;
                checked
                {
                    replyCount++;
                    nDrops = 0;
                }
            }
            else
            {
                checked
                {
                    nDrops++;
                }
            }
            if (nDrops == n)
            {
                Globals.HandleError(string.Format(StringResolver.ResolveString(113761662), host), theDebug, exitIfManaged: false, ExitResult: false);
                autoEvent.Set();
            }
            else
            {
                if (replyCount < n)
                {
                    checked
                    {
                        DateTime now = DateTime.Now;
                        if (now.Subtract(scriptStartTime).TotalSeconds > maxTimeout - 3)
                        {
                            Globals.HandleError(StringResolver.ResolveString(113761542), theDebug, exitIfManaged: false, ExitResult: false);
                            autoEvent.Set();
                            return;
                        }
                    }
                    Thread.Sleep(1000);
                    m_Pinger.StartPing(previousTrip);
                    return;
                }
                double average = Total / replyCount;
                double sumOfSquares = 0.0;
                foreach (double item in jitterValues)
                {
                    sumOfSquares += (item - average) * (item - average);
                }
                double deviation = checked(Math.Sqrt(sumOfSquares / (jitterValues.Count - 1)));
                theDebug.AppendLine(string.Empty, true);
                theDebug.AppendLine(string.Format(StringResolver.ResolveString(113761349), deviation), true);
                Globals.ExitToPRTG(deviation.ToString(StringResolver.ResolveString(113761400)).Replace(StringResolver.ResolveString(113761397), StringResolver.ResolveString(113761293)), StringResolver.ResolveString(113761285), Result: Globals.eReturn.OK, ExitResult: false, theDebug);
                autoEvent.Set();
            }
        }

        private static void ShowHelp()
        {
            List<string> list = new List<string>();
            list.Add(StringResolver.ResolveString(113761308));
            list.Add(StringResolver.ResolveString(113761502));
            Globals.ShowHelp(StringResolver.ResolveString(113761453), list, theDebug, StringResolver.ResolveString(113762133), false, true);
        }
    }
}
