/*
 * Command-line sensor that reports how many jobs sit in one print queue on a local or remote print
 * server, optionally adding printer status flags, or else prints the names of all queues. Run
 * calls ParseArguments to fill the static option fields, starts a ShareSession when a user name
 * was given, logs WMI data, then calls ListQueues or CountJobs, and ends the session in its
 * finally block. Errors reaching Run go to Globals.HandleError. CountJobs must call GetStatusText
 * before choosing its return code, because GetStatusText is what raises the shared statusLevel.
 */
using CustomSensors;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PrinterSensor
{
    [StandardModule]
    internal sealed class QueueMonitor
    {
        /// <summary>
        /// Shared log for every method here; ParseArguments initialises it once the arguments are
        /// known.
        /// </summary>
        private static DebugWriter debugWriter = new DebugWriter();
        /// <summary>
        /// Display names for the thirteen status flags; index i matches statusLevels[i] and case i
        /// in GetStatusText, so the three must keep the same order and length.
        /// </summary>
        private static string[] statusNames = new string[] { StringTable.ci(364652296), StringTable.ci(364652312), StringTable.ci(364652325), StringTable.ci(364652487), StringTable.ci(364652497), StringTable.ci(364652517), StringTable.ci(364652426), StringTable.ci(364652447), StringTable.ci(364652451), StringTable.ci(364652478), StringTable.ci(364651586), StringTable.ci(364651630), StringTable.ci(364651646) };
        /// <summary>
        /// Per-flag severity, 2 by default; the four-character option overrides them by position,
        /// capped at 3, and a value of 0 or less keeps that flag out of the result.
        /// </summary>
        private static int[] statusLevels = new int[] { 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2 };
        private static string userName = string.Empty;
        private static string password = string.Empty;
        private static string serverName = string.Empty;
        private static string serverDisplayName = string.Empty;
        private static string queueName = string.Empty;
        /// <summary>
        /// Minimum job age in seconds; 0 counts every job submitted before now.
        /// </summary>
        private static int minJobAge = 0;
        private static bool checkStatus = false;
        private static bool listQueues = false;
        /// <summary>
        /// Highest severity among set flags; only GetStatusText raises it, and CountJobs maps it to
        /// the return code.
        /// </summary>
        private static int statusLevel = 0;

        [STAThread]
        public static void Run()
        {
            // Declared outside the try so the finally block can end a session even when parsing or
            // counting throws.
            ShareSession session = null;
            try
            {
                ParseArguments();
                // A blank user name runs with the current credentials and no session.
                if (userName.Trim().Length > 0)
                {
                    session = new ShareSession(userName, password);
                    session.Begin();
                }
                try
                {
                    // The WMI query only feeds the debug log, so its failure is ignored.
                    LogWmiInfo();
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    ProjectData.ClearProjectError();
                }
                // Listing queues replaces job counting; the two never run together.
                if (listQueues)
                {
                    ListQueues();
                }
                else
                {
                    CountJobs();
                }
                
                // The finally block still runs after this return and ends the session.
                return;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Failures from parsing, connecting or counting are reported here instead of
                // propagating out of Main.
                Globals.HandleError(ex, debugWriter, false);
                ProjectData.ClearProjectError();
                return;
            }
            finally
            {
                if (session != null)
                    session.End();
            }
        }

        /// <summary>
        /// Fills the static option fields; a later argument with the same prefix overwrites an
        /// earlier one, and matching is case-sensitive because CompareString is called with text
        /// comparison off.
        /// </summary>
        private static void ParseArguments()
        {
            // Arguments are read through MyProject.Application and may be replaced by
            // Globals.CheckPipe before parsing.
            ReadOnlyCollection<string> args = MyProject.Application.CommandLineArgs;
            Globals.CheckPipe(ref args, debugWriter);
            if (args == null)
                ShowHelp();
            foreach (string arg in args)
            {
                // Two-character flags must match exactly; a longer argument never sets them.
                if (arg.Length == 2)
                {
                    if (Operators.CompareString(arg, StringTable.ci(364651534), false) == 0)
                        checkStatus = true;
                    else if (Operators.CompareString(arg, StringTable.ci(364651525), false) == 0)
                        listQueues = true;
                }
                // Value options: the first three characters select the option, each accepted under
                // two spellings, and the rest is the value, so a value is at least one character
                // long.
                if (arg.Length > 3)
                {
                    string prefix = arg.Substring(0, 3);
                    if (Operators.CompareString(prefix, StringTable.ci(364651548), false) == 0 || Operators.CompareString(prefix, StringTable.ci(364651562), false) == 0)
                        userName = arg.Substring(3);
                    else if (Operators.CompareString(prefix, StringTable.ci(364651552), false) == 0 || Operators.CompareString(prefix, StringTable.ci(364651582), false) == 0)
                        password = arg.Substring(3);
                    else if (Operators.CompareString(prefix, StringTable.ci(364651572), false) == 0 || Operators.CompareString(prefix, StringTable.ci(364651714), false) == 0)
                    {
                        serverName = arg.Substring(3);
                        // serverDisplayName keeps the text as typed for error messages, since
                        // serverName is later prefixed or cleared.
                        serverDisplayName = arg.Substring(3);
                    }
                    else if (Operators.CompareString(prefix, StringTable.ci(364651736), false) == 0 || Operators.CompareString(prefix, StringTable.ci(364651734), false) == 0)
                        queueName = arg.Substring(3);
                    else if (Operators.CompareString(prefix, StringTable.ci(364651756), false) == 0 || Operators.CompareString(prefix, StringTable.ci(364651770), false) == 0)
                    {
                        // A non-numeric age is ignored and minJobAge keeps its previous value.
                        if (Versioned.IsNumeric(arg.Substring(3)))
                            minJobAge = Conversions.ToInteger(arg.Substring(3));
                    }

                    // Checked independently of the three-character prefixes, so the four-character
                    // option is matched even if a three-character test also matched.
                    if (arg.Length > 4)
                    {
                        string longPrefix = arg.Substring(0, 4);
                        if (Operators.CompareString(longPrefix, StringTable.ci(364651760), false) == 0 || Operators.CompareString(longPrefix, StringTable.ci(364651661), false) == 0)
                        {
                            // Comma-separated levels map by position to statusLevels; entries past
                            // the thirteenth are dropped and unparsable ones leave the current
                            // value. Example: values 0,3,5 set levels 0, 3 and 3 for the first
                            // three flags, and the rest stay 2.
                            string[] levels = arg.Substring(4).Split(new char[] { ',' });
                            int last = checked(Math.Min(levels.Length - 1, statusLevels.Length - 1));
                            for (int i = 0; i <= last; i = checked(i + 1))
                            {
                                // Values above 3 are capped; negatives are stored but act like 0,
                                // since GetStatusText requires a level above 0.
                                if (int.TryParse(levels[i], out int level))
                                    statusLevels[i] = Math.Min(level, 3);
                            }
                        }
                    }
                }
            }
            // Runs after the loop so the log is set up with the final user name and password,
            // before the password is reformatted below.
            debugWriter.Init(args, new string[] { userName, password }, true);
            // A server is always required; a queue only when counting jobs.
            if (Operators.CompareString(serverName, string.Empty, false) == 0 || (Operators.CompareString(queueName, string.Empty, false) == 0 && !listQueues))
                ShowHelp();
            password = Globals.FormatString(password);
            // The prefix is added only when absent, so a server name already given with it is left
            // as is.
            if (!serverName.StartsWith(StringTable.ci(364651674)))
                serverName = StringTable.ci(364651674) + serverName;
            // A local address clears serverName, and GetPrintServer then passes null to
            // PrintServer; serverDisplayName keeps the typed value.
            if (Globals.IsLocalIpAddress(serverName))
                serverName = null;
        }

        /// <summary>
        /// Each call builds a new PrintServer with enumeration access only.
        /// </summary>
        private static PrintServer GetPrintServer()
        {
            try
            {
                return new PrintServer(serverName, PrintSystemDesiredAccess.EnumerateServer);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // One specific HRESULT becomes a message naming the server; any other failure is
                // rethrown with its original stack.
                if (Marshal.GetHRForException(ex) == -2147023095)
                    throw new Exception(StringTable.ci(364651665) + serverName);
                else
                    throw;
            }
        }

        /// <summary>
        /// Names are joined into one console line; any occurrence of the join separator inside a
        /// name is replaced first, so the output splits back into exactly one entry per queue.
        /// </summary>
        private static void ListQueues()
        {
            List<string> list = new List<string>();
            foreach (PrintQueue pq in GetPrintServer().GetPrintQueues())
                list.Add(pq.Name.Replace(StringTable.ci(364651696), StringTable.ci(364651848)));
            Console.WriteLine(string.Join(StringTable.ci(364651696), list.ToArray()));
        }

        /// <summary>
        /// Counts jobs older than minJobAge, optionally appends status text, and hands the count,
        /// message and return code to Globals.ExitToPRTG.
        /// </summary>
        private static void CountJobs()
        {
            int jobCount = 0;
            string statusText = string.Empty;
            PrintQueue pq;
            debugWriter.AppendLine(StringTable.ci(364651847), true);
            try
            {
                pq = GetPrintServer().GetPrintQueue(queueName);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Same HRESULT as in GetPrintServer, here reported with the queue name and the
                // server as typed.
                if (Marshal.GetHRForException(ex) == -2147023095)
                    throw new Exception(string.Format(StringTable.ci(364651874), queueName, serverDisplayName));
                else
                    throw;
            }
            try
            {
                // A failed refresh is ignored and counting proceeds with the queue data already
                // loaded.
                pq.Refresh();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
            // Every job is logged, but counted only when its local submission time plus minJobAge
            // seconds is earlier than now. Example: with minJobAge 60, a job submitted 30 seconds
            // ago is skipped and one submitted 61 seconds ago is counted.
            foreach (PrintSystemJobInfo printJobInfo in pq.GetPrintJobInfoCollection())
            {
                debugWriter.AppendLine(string.Format(StringTable.ci(364651792), printJobInfo.JobName), true);
                DateTime time = TimeZone.CurrentTimeZone.ToLocalTime(printJobInfo.TimeJobSubmitted);
                if (DateTime.Compare(time.AddSeconds(minJobAge), DateTime.Now) < 0)
                    jobCount = checked(jobCount + 1);
            }

            // Without the status option statusText stays empty and statusLevel stays 0.
            if (checkStatus)
                statusText = GetStatusText(pq);
            string message;
            // The age filter switches to a message format that also carries minJobAge.
            if (minJobAge > 0)
                message = string.Format(StringTable.ci(364651995), jobCount, minJobAge, statusText);
            else
                message = string.Format(StringTable.ci(364651809), jobCount, statusText);
            // Levels 0 and 1 keep the default eReturn value, so a level-1 flag shows in the text
            // without changing the outcome.
            Globals.eReturn returnCode = default(Globals.eReturn);
            switch (statusLevel)
            {
                case 2:
                    returnCode = Globals.eReturn.PrtgWarning;
                    break;

                case 3:
                    returnCode = Globals.eReturn.PrtgError;
                    break;
            }
            // The job count is the reported value; message and return code accompany it.
            Globals.ExitToPRTG(jobCount, message, returnCode, false, debugWriter);
        }

        /// <summary>
        /// Writes WMI data to the debug log only: for each object the query returns it invokes a
        /// method with one null argument, then logs each property as name and value. A property
        /// whose value cannot be read is skipped. Always returns false, and Run ignores the result.
        /// </summary>
        private static bool LogWmiInfo()
        {
            var scope = new System.Management.ManagementScope(StringTable.ci(364651929));
            scope.Connect();
            System.Management.ObjectQuery query = new System.Management.ObjectQuery(string.Format(StringTable.ci(364651948), StringTable.ci(364651114)));
            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(scope, query);
            using (var enumerator = searcher.Get().GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var managementObject = (System.Management.ManagementObject)enumerator.Current;
                    managementObject.InvokeMethod(StringTable.ci(364651111), new object[1]);
                    debugWriter.AppendLine(StringTable.ci(364651019), true);
                    var enumerator2 = managementObject.Properties.GetEnumerator();
                    while (enumerator2.MoveNext())
                    {
                        var propertyData = (System.Management.PropertyData)enumerator2.Current;
                        try
                        {
                            debugWriter.AppendLine(propertyData.Name + StringTable.ci(364651015) + Conversions.ToString(managementObject[propertyData.Name]), true);
                        }
                        catch (Exception ex)
                        {
                            ProjectData.SetProjectError(ex);
                            ProjectData.ClearProjectError();
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the thirteen queue flags in the order of statusNames, raises statusLevel to the
        /// highest level of any set flag whose level is above 0, and returns a prefix plus the
        /// joined names of those flags, or an empty string when none count. Example: with default
        /// levels, an offline queue with low toner gives statusLevel 2 and the names at indexes 3
        /// and 11.
        /// </summary>
        private static string GetStatusText(PrintQueue queue)
        {
            debugWriter.AppendLine(StringTable.ci(364651038), true);
            List<string> list = new List<string>();
            bool isSet = false;
            // The loop bound comes from statusLevels, so the switch cases and statusNames must
            // cover every index.
            int last = checked(statusLevels.Length - 1);
            for (int i = 0; i <= last; i = checked(i + 1))
            {
                switch (i)
                {
                    case 0:
                        isSet = queue.IsDoorOpened;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651069), queue.IsDoorOpened), true);
                        break;

                    case 1:
                        isSet = queue.IsManualFeedRequired;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651201), queue.IsManualFeedRequired), true);
                        break;

                    case 2:
                        isSet = queue.NeedUserIntervention;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651234), queue.NeedUserIntervention), true);
                        break;

                    case 3:
                        isSet = queue.IsOffline;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651143), queue.IsOffline), true);
                        break;

                    case 4:
                        isSet = queue.IsOutOfMemory;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651157), queue.IsOutOfMemory), true);
                        break;

                    case 5:
                        isSet = queue.IsOutOfPaper;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651197), queue.IsOutOfPaper), true);
                        break;

                    case 6:
                        isSet = queue.IsPaperJammed;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651334), queue.IsPaperJammed), true);
                        break;

                    case 7:
                        isSet = queue.HasPaperProblem;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651375), queue.HasPaperProblem), true);
                        break;

                    case 8:
                        isSet = queue.IsPaused;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651383), queue.IsPaused), true);
                        break;

                    case 9:
                        isSet = queue.IsInError;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651270), queue.IsInError), true);
                        break;

                    case 10:
                        isSet = queue.IsNotAvailable;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651286), queue.IsNotAvailable), true);
                        break;

                    case 11:
                        isSet = queue.IsTonerLow;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651320), queue.IsTonerLow), true);
                        break;

                    case 12:
                        // Inverted: the flag is set when the queue has no toner, while the log
                        // shows the raw HasToner value.
                        isSet = !queue.HasToner;
                        debugWriter.AppendLine(string.Format(StringTable.ci(364651468), queue.HasToner), true);
                        break;
                }

                debugWriter.AppendLine(string.Format(StringTable.ci(364651472), isSet, statusLevels[i]), true);
                if (isSet && statusLevels[i] > 0)
                {
                    debugWriter.AppendLine(StringTable.ci(364651514), true);
                    // statusLevel only grows; it is never lowered here.
                    statusLevel = Math.Max(statusLevel, statusLevels[i]);
                    list.Add(statusNames[i]);
                }
                debugWriter.AppendLine(string.Format(StringTable.ci(364651405), statusLevel), true);
            }
            string result;
            if (list.Count == 0)
                result = string.Empty;
            else
                result = StringTable.ci(364651408) + string.Join(StringTable.ci(364651443), list.ToArray());
            return result;
        }

        /// <summary>
        /// Collects the help lines in display order and hands them, with the other help texts, to
        /// Globals.ShowHelp.
        /// </summary>
        private static void ShowHelp()
        {
            var list = new List<string>();
            list.Add(StringTable.ci(364650570));
            list.Add(StringTable.ci(364650615));
            list.Add(StringTable.ci(364650543));
            list.Add(StringTable.ci(364650750));
            list.Add(StringTable.ci(364650816));
            list.Add(StringTable.ci(364650772));
            list.Add(StringTable.ci(364650974));
            list.Add(StringTable.ci(364650934));
            list.Add(StringTable.ci(364654120));
            list.Add(StringTable.ci(364654288));
            list.Add(StringTable.ci(364654245));
            list.Add(StringTable.ci(364654431));
            Globals.ShowHelp(StringTable.ci(364654346), list, debugWriter, StringTable.ci(364654547), false, true);
        }
    }
}
