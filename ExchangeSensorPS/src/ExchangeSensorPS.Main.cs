/*
 * Connects to an Exchange remote PowerShell endpoint over WS-Man with Kerberos credentials, runs
 * the cmdlets picked by the "Item" argument, and prints either a list of discoverable objects
 * (meta mode) or channel values for one object (work mode). Main registers argument definitions in
 * the shared Config singleton, parses and defaults them, opens the runspace, decides whether the
 * server counts as Exchange 2010, then dispatches to one Get*Information method. Those methods
 * fill MetaResultOutput through ParseMetaResult or ResultOutput through ParseStatis. All state is
 * static and shared: ErrorMessage, both outputs, the runspace, the version flag and the
 * active-copy flag that ParseStatis passes between calls. Failures travel as exceptions to Main,
 * which prints an error result, and the runspace is closed in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using Lordalix.Xml;
using Lordalix.Config;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections;
using Lordalix.Logging;

namespace ExchangeSensorPS
{
    /// <summary>
    /// Static entry point and helpers; every member works on the shared static fields, so one
    /// process handles exactly one sensor request.
    /// </summary>
    public class ExchangeSensorProgram
    {
        /// <summary>
        /// Maps output keys ("name", "id") to the PowerShell property read for them. Each meta
        /// method fills it with Add, which throws on a duplicate key, so only one meta method can
        /// run per process.
        /// </summary>
        private static Dictionary<string, string> ChannelAssoc = new Dictionary<string, string>();
        /// <summary>
        /// Used until Main replaces it with the configured logger right after argument parsing;
        /// anything logged before that goes through this instance.
        /// </summary>
        private static Logger _logger = new Logger(null, false);
        /// <summary>
        /// Set by argument parsing, by ConnectToExchange on a transport failure and by RunCommand
        /// on a remote failure; Main prefixes it to the exception text and, if it is still set
        /// after collection, prints it as an error.
        /// </summary>
        public static string ErrorMessage;
        /// <summary>
        /// ParseStatis appends notes to this object's Text with += and sometimes replaces it
        /// outright; Main prints it when no meta items were collected.
        /// </summary>
        public static Lordalix.Xml.Prtg ResultOutput = new Lordalix.Xml.Prtg("Ok");
        public static Lordalix.Xml.PrtgMeta MetaResultOutput = new Lordalix.Xml.PrtgMeta();
        /// <summary>
        /// Set only by GetExchangeProductVersion; when true, DAG work mode runs an extra
        /// Get-MailboxDatabase query and the "not a DAG-member" note is suppressed.
        /// </summary>
        public static bool isExchange2010 = false;
        /// <summary>
        /// Created once by ConnectToExchange, used by every RunCommand pipeline, closed by
        /// Disconnect.
        /// </summary>
        public static Runspace Runspace;
        /// <summary>
        /// Written by the activation-state branch of ParseStatis and read by the
        /// activation-preference branch, possibly in a later ParseStatis call, so the state channel
        /// must be parsed before the preference.
        /// </summary>
        private static bool temporaryDAGActiveCopyStatus;
        /// <summary>
        /// Attached once when the runspace is created; logs each state transition and, when the
        /// transition carries an exception, logs that exception as well.
        /// </summary>
        private static void RunspaceStateChanged(object sender, EventArgs args)
        {
            var arg = (RunspaceStateEventArgs)args;
            _logger.Debug(string.Format("  runspace state changed to: {0}", arg.RunspaceStateInfo.State));

            if (arg.RunspaceStateInfo.Reason != null)
            {
                _logger.Error("    exception occured during state change", arg.RunspaceStateInfo.Reason);
            }
        }

        public static int Main(string[] args)
        {
            try
            {
                // The definitions must exist before parseArguments runs, since parsing validates
                // against them.
                ExchangeSensorProgram.InitializeCommandlineParam();
                // On a parse failure ErrorMessage is thrown as the exception text; the catch then
                // prints ErrorMessage plus that same message, so the text appears twice.
                if (!Lordalix.Config.Config.Instance.parseArguments(args, out ErrorMessage)) throw (new Exception(ErrorMessage));
                // Defaults must be filled before connecting: the port default of 80 feeds
                // Convert.ToUInt16, and the Base64 password is decoded here.
                SetDefaultArguments();

                _logger = Utils.CreateLogger(Lordalix.Config.Config.Instance);

                ConnectToExchange();
                _logger.Info("connection established");

                GetExchangeProductVersion();
                if (isExchange2010) { _logger.Info("detected exchange 2010"); }

                // The Item value is lower-cased, so "MetaMailbox" and "metamailbox" match alike; a
                // null or unknown Item falls to default, collects nothing and ends in the "No
                // results returned." branch below.
                switch (((string)Lordalix.Config.Config.Instance["Item"])?.ToLower())
                {
                    case "metamailbox":
                        GetMailboxInformation(Types.MethodTypes.MetaMethod);
                        break;
                    case "metapublicfolder":
                        GetPublicFolderInformation(Types.MethodTypes.MetaMethod);
                        break;
                    case "metadatabases":
                        GetMailboxDBInformation(Types.MethodTypes.MetaMethod);
                        break;
                    case "metadatabasesdag":
                        GetDatabaseDAGInformation(Types.MethodTypes.MetaMethod);
                        break;
                    case "metaqueue":
                        GetMailQueueInformation(Types.MethodTypes.MetaMethod);
                        break;
                    case "mailbox":
                        GetMailboxInformation(Types.MethodTypes.WorkMethod);
                        break;
                    case "publicfolder":
                        GetPublicFolderInformation(Types.MethodTypes.WorkMethod);
                        break;
                    case "mailboxdatabase":
                        GetMailboxDBInformation(Types.MethodTypes.WorkMethod);
                        break;
                    case "backup":
                        // Backup uses the same database lookup as mailboxdatabase but reads the
                        // channel list in Types.Backup.
                        GetMailboxDBInformation(Types.MethodTypes.WorkMethod, true);
                        break;
                    case "dag":
                        GetDatabaseDAGInformation(Types.MethodTypes.WorkMethod);
                        break;
                    case "queue":
                        GetMailQueueInformation(Types.MethodTypes.WorkMethod);
                        break;
                    default:
                        break;
                }
                _logger.Info("data collection finished");

                // Output priority: a pending ErrorMessage wins over any data, then meta items,
                // then work channels; its text is appended to whatever notes ParseStatis already
                // put in Text.
                if (!string.IsNullOrEmpty(ErrorMessage))
                {
                    _logger.Error(ErrorMessage);

                    ResultOutput.Error = true;
                    ResultOutput.Text += ErrorMessage;

                    _logger.Debug(ResultOutput.ToString());
                    ResultOutput.Print(null);
                }
                else if (ExchangeSensorProgram.MetaResultOutput.Items.Count > 0)
                {
                    _logger.Debug("meta result written");
                    _logger.Debug(MetaResultOutput.ToString());
                    ExchangeSensorProgram.MetaResultOutput.Print(null);
                }
                else if (ExchangeSensorProgram.ResultOutput.Results.Count > 0)
                {
                    _logger.Debug("result written");
                    _logger.Debug(ResultOutput.ToString());
                    ExchangeSensorProgram.ResultOutput.Print(null);
                }
                else
                {
                    // Reached when a method neither threw nor added anything, for example a
                    // metaqueue scan where no server matched the configured name.
                    ResultOutput.Error = true;
                    ResultOutput.Text = "No results returned.";
                    ResultOutput.Print(null);

                    _logger.Debug("no result written");
                }

                // Every outcome that did not throw returns 0, including the error outputs printed
                // above; only the catch returns 5.
                return 0;
            }
            catch (Exception e)
            {
                _logger.Error("Exception occured", e);

                // Replaces the whole output, dropping any channels already collected. With a
                // RemoteException from RunCommand the text is its shell-access message followed by
                // the exception message; with a null ErrorMessage the text starts with a space.
                ResultOutput = new Lordalix.Xml.Prtg(ErrorMessage + " " + e.Message) { Error = true };

                _logger.Debug(ResultOutput.ToString());
                ResultOutput.Print(null);

                return 5;
            }
            finally
            {
                // Runs even when connecting failed; Disconnect checks the runspace state itself.
                Disconnect();
            }
        }

        private static void GetDatabaseDAGInformation(Types.MethodTypes method)
        {
            // Meta mode lists databases whose ReplicationType is "Remote"; both name and id come
            // from Name, because work mode builds the identity from the database name.
            if (method == Types.MethodTypes.MetaMethod)
            {
                ChannelAssoc.Add("name", "Name");
                ChannelAssoc.Add("id", "Name");

                var psResult = RunCommand("Get-MailboxDatabase", new Collection<CommandParameter>() {
                    new CommandParameter("-server", Lordalix.Config.Config.Instance["server"] as string),
                    new CommandParameter("-status")
                });

                // An empty mailbox-database list throws, while an empty public-folder-database
                // list is tolerated and keeps the mailbox entries already added.
                if (CheckNullAndCount(psResult))
                {
                    ParseMetaResult(psResult, ChannelAssoc, MetaResultOutput, false, true);

                    // Add also Public-Folder-Databases
                    psResult = RunCommand("Get-PublicFolderDatabase", new Collection<CommandParameter>() {
                         new CommandParameter("-server", Lordalix.Config.Config.Instance["server"] as string)
                    });

                    if (CheckNullAndCount(psResult))
                    {
                        ParseMetaResult(psResult, ChannelAssoc, MetaResultOutput, false, true);
                        return;
                    }
                }
                else
                {
                    throw new Exception(string.Format("No DAG Mailbox found on server '{0}'", Lordalix.Config.Config.Instance["server"]));
                }
            }
            else
            {
                // The identity combines Object and server, e.g. Object "DB01" with server "EX01"
                // gives "DB01\EX01", selecting that database's copy on that server.
                var psResult = RunCommand("Get-MailboxDatabaseCopyStatus", new Collection<CommandParameter> { new CommandParameter("-Identity", string.Format("{0}\\{1}", Lordalix.Config.Config.Instance["Object"], Lordalix.Config.Config.Instance["server"])) });

                if (CheckNullAndCount(psResult))
                {
                    // ParseStatis needs exactly one copy-status object; its activation-state
                    // branch stores the active flag that the 2010 follow-up below reads.
                    ParseStatis(psResult, Types.DatabaseDAG);

                    if (isExchange2010)
                    {
                        // On 2010 the activation preference is read from Get-MailboxDatabase
                        // instead, unless Types.Units lists "activationpreference", that name
                        // reaches the activation-preference branch of ParseStatis.
                        psResult = RunCommand("Get-MailboxDatabase", new Collection<CommandParameter> { new CommandParameter("-Identity", Lordalix.Config.Config.Instance["Object"] as string) });
                        if (CheckNullAndCount(psResult))
                        {
                            // Channel 1 is filled from ActivationPreference by a second
                            // ParseStatis call, which adds its result to the same ResultOutput.
                            var items = new Tuple<int, string>[] { new Tuple<int, string>(1, "ActivationPreference") };
                            ParseStatis(psResult, items);
                        }
                    }
                }
                else
                {
                    throw new Exception(string.Format("No Database with ID '{0}\\{1}' found", Lordalix.Config.Config.Instance["Object"], Lordalix.Config.Config.Instance["server"]));
                }
            }
        }

        private static void GetMailboxDBInformation(Types.MethodTypes method, bool isBackup = false)
        {
            // Meta mode lists mailbox databases and then public-folder databases, using Guid as
            // the id that work mode later matches.
            if (method == Types.MethodTypes.MetaMethod)
            {
                ChannelAssoc.Add("name", "Name");
                ChannelAssoc.Add("id", "Guid");

                var psResult = RunCommand("Get-MailboxDatabase", new Collection<CommandParameter>() {
                    new CommandParameter("-server", Lordalix.Config.Config.Instance["server"] as string),
                    new CommandParameter("-status")
                });

                // Only an empty mailbox-database list throws; the public-folder query may add
                // nothing without error.
                if (CheckNullAndCount(psResult))
                {
                    ParseMetaResult(psResult, ChannelAssoc, MetaResultOutput);

                    // Add also Public-Folder-Databases
                    psResult = RunCommand("Get-PublicFolderDatabase", new Collection<CommandParameter>() {
                        new CommandParameter("-server", Lordalix.Config.Config.Instance["server"] as string)
                    });

                    if (CheckNullAndCount(psResult))
                    {
                        ParseMetaResult(psResult, ChannelAssoc, MetaResultOutput);
                        return;
                    }
                }
                else
                {
                    throw new Exception(string.Format("No Mailbox found on server '{0}'", Lordalix.Config.Config.Instance["server"]));
                }
            }
            else
            {
                // The Object argument is compared to each database's guid as exact strings, so it
                // must match the id text listed in meta mode.
                var psResult = GetMailboxDatabase(Lordalix.Config.Config.Instance["Object"] as string);

                if (CheckNullAndCount(psResult))
                { ParseStatis(psResult, isBackup ? Types.Backup : Types.Database); return; }
                
                // Fallback when no mailbox database matched: the same Object is tried as a
                // public-folder database identity.
                psResult = RunCommand("Get-PublicFolderDatabase", new Collection<CommandParameter> {
                    new CommandParameter("-Identity", Lordalix.Config.Config.Instance["Object"] as string),
                    new CommandParameter("-status")
                });

                if (CheckNullAndCount(psResult)) { ParseStatis(psResult, isBackup ? Types.Backup : Types.Database); return; }

                // Reached only when neither lookup produced an object.
                throw new Exception(string.Format("No Database with ID '{0}' found", Lordalix.Config.Config.Instance["Object"]));
            }
        }
        private static void GetPublicFolderInformation(Types.MethodTypes method)
        {

            // Meta mode lists every public folder recursively with EntryID as id; folderpath makes
            // ParseMetaResult add the path to each name and drop the root folder.
            if (method == Types.MethodTypes.MetaMethod)
            {
                ChannelAssoc.Add("name", "Name");
                ChannelAssoc.Add("id", "EntryID");

                var psResult = RunCommand("Get-PublicFolder", new Collection<CommandParameter> { new CommandParameter("-Recurse") });

                if (CheckNullAndCount(psResult))
                {
                    ParseMetaResult(psResult, ChannelAssoc, MetaResultOutput, true);
                    return;
                }
                else
                {
                    throw new Exception("No Public folder found");
                }
            }
            else
            {
                // A path-style Object such as "\Sales" is first swapped for the matching folder's
                // EntryID; a missing Object throws here and Main reports it.
                if(Lordalix.Config.Config.Instance["Object"].ToString().StartsWith("\\")) ConvertIdentitytoEntryID();

                // Get-PublicFolderStatistics must return exactly one object for ParseStatis to
                // accept it.
                var psResult = RunCommand("Get-PublicFolderStatistics", new Collection<CommandParameter> { new CommandParameter("-Identity", Lordalix.Config.Config.Instance["Object"] as string) });
                if (CheckNullAndCount(psResult)){ ParseStatis(psResult, Types.PublicFolder); return; }

                throw new Exception(string.Format("No PublicFolder with ID '{0}' found", Lordalix.Config.Config.Instance["Object"]));
            }
        }

        private static void GetMailboxInformation(Types.MethodTypes method)
        {
            // Meta mode lists every mailbox on the server with DisplayName as name and
            // MapiIdentity as id.
            if (method == Types.MethodTypes.MetaMethod)
            {
                ChannelAssoc.Add("name", "DisplayName");
                ChannelAssoc.Add("id", "MapiIdentity");

                var psResult = RunCommand("Get-MailboxStatistics", new Collection<CommandParameter> { new CommandParameter("-server", Lordalix.Config.Config.Instance["server"] as string) });

                if (CheckNullAndCount(psResult))
                {
                    ParseMetaResult(psResult, ChannelAssoc, MetaResultOutput);
                    return;
                }
                else
                {
                    throw new Exception(string.Format("No Mailbox found on server '{0}'", Lordalix.Config.Config.Instance["server"]));
                }
            }
            else
            {
                // Work mode passes Object straight to -Identity; zero results throw below, more
                // than one makes ParseStatis throw.
                var psResult = RunCommand("Get-MailboxStatistics", new Collection<CommandParameter> { new CommandParameter("-Identity", Lordalix.Config.Config.Instance["Object"] as string) });
                if (CheckNullAndCount(psResult)){ ParseStatis(psResult, Types.Mailbox); return; }
                
                throw new Exception(string.Format("No Mailbox with ID '{0}' found", Lordalix.Config.Config.Instance["Object"]));
            }
        }

        
        /// <summary>
        /// Keeps the first message only: a later call does nothing while ErrorMessage is non-empty.
        /// </summary>
        private static void CheckAndModifyErrorMessage(string errmsg)
        {
            if (string.IsNullOrEmpty(ErrorMessage))
            {
                ErrorMessage = errmsg;
            }
        }

        /// <summary>
        /// define global commandline argumentst with definitions
        /// </summary>
        public static void InitializeCommandlineParam()
        {
            // general parameter for the script
            Lordalix.Config.Config.Instance.Items.Add(new ConfigItem("server", "server", "The host address of the exchange server", true, true));
            // The port is range-checked to 1..65535; when omitted SetDefaultArguments sets 80.
            Lordalix.Config.Config.Instance.Items.Add(new ConfigItemInteger("port", "port", "The port of the exchange server", false) { 
                Minimum=1,
                Maximum=65535 });
            Lordalix.Config.Config.Instance.Items.Add(new ConfigItem("username", "user", "Username", true,true));
            Lordalix.Config.Config.Instance.Items.Add(new ConfigItem("password", "password", "Password", true, true));
            // Plain Base64 of UTF-8 text; SetDefaultArguments decodes it and overwrites any
            // password given directly.
            Lordalix.Config.Config.Instance.Items.Add(new ConfigItem("Encrypted Password", "secpw", "Password as Base64 String", false, true));
            // "error" makes an unmounted database throw in ParseStatis; any other value, including
            // the default "warning", only flags the channel.
            Lordalix.Config.Config.Instance.Items.Add(new ConfigItem("unmounted", "unmount", "How to handle the unmount state", false, true));
            // Read with Convert.ToBoolean, so values must be "true" or "false" (any case); the
            // default is "false".
            Lordalix.Config.Config.Instance.Items.Add(new ConfigItem("remount", "remount", "Shall a remount tried or not", false, true));
            // Selects the branch of the switch in Main.
            Lordalix.Config.Config.Instance.Items.Add(new ConfigItem("Item","item","What operation should be run",true,true));
            // Its meaning depends on Item: a database name for dag, a guid for mailboxdatabase and
            // backup, a mailbox identity, or a folder path or EntryID for publicfolder.
            Lordalix.Config.Config.Instance.Items.Add(new ConfigItem("Object","object","Arguments for operation",false,true));
            Lordalix.Config.Config.Instance.Items.Add(new ConfigItem("Debugfile", "debugfile", "Enable Debug Log and set Sensor ID to be used for Logfile Name", false, true));
        }

        /// <summary>
        /// Builds one MetaItem per PowerShell object, copying each mapped property under its output
        /// key; properties that are missing or null leave that key unset. With remoteOnly every
        /// object must carry ReplicationType, and only "Remote" ones are kept.
        /// </summary>
        public static void ParseMetaResult(Collection<PSObject> psResult, Dictionary<string, string> paramNames, Lordalix.Xml.PrtgMeta result, bool folderpath = false, bool remoteOnly = false)
        {
            foreach (PSObject Item in psResult)
            {
                var mitem = new Lordalix.Xml.MetaItem();

                if (!remoteOnly || Item.Properties["ReplicationType"].Value.Equals("Remote"))
                {
                    foreach (var name in paramNames)
                    {
                        // The null-conditional skips both an absent property and a null value
                        // instead of throwing.
                        if (Item.Properties[name.Value]?.Value != null)
                            mitem.Properties[name.Key] = Item.Properties[name.Value].Value.ToString();
                    }

                    // Only in ObjectList for Public Folder
                    if (folderpath && Item.ToString() != "Microsoft.Exchange.Data.Mapi.PublicFolderStatistics")
                    {
                        var prop = Item.Properties["Identity"];
                        if (prop != null && prop.Value != null)
                        {
                            // continue skips the Add below, so the root folder never appears in
                            // the list.
                            if (prop.Value.ToString() == "\\")
                            {
                                // Do not take the rootfolder into the list
                                continue;
                            }

                            // For example, name "Sales" and Identity "\Projects\Sales" give "Sales
                            // - \Projects\Sales", which keeps same-named folders apart.
                            mitem.Properties["name"] = mitem.Properties["name"] + " - " + prop.Value.ToString();
                        }
                    }
                    result.Items.Add(mitem);
                }
            }
        }

        /// <summary>
        /// Fills missing values by item name and decodes the Base64 password. The loop visits every
        /// item, so the password is overwritten whenever secpw was given, whatever order the items
        /// are in.
        /// </summary>
        public static void SetDefaultArguments()
        {
            foreach (var prm in Lordalix.Config.Config.Instance.Items)
            {
                if (prm.Value == null)
                {
                    switch (prm.Name)
                    {
                        case "unmounted":
                            prm.Value = "warning";
                            break;
                        case "remount":
                            prm.Value = "false";
                            break;
                        case "port":
                            // Stored as an int while the other defaults are strings;
                            // ConnectToExchange accepts either through Convert.ToUInt16.
                            prm.Value = 80;
                            break;
                        default:
                            break;
                    }

                }

                if (prm.Name.Equals("Encrypted Password") && prm.Value != null)
                {
                    var pw = Lordalix.Config.Config.Instance["Encrypted Password"] as string;
                    // For example "cGFzcw==" decodes to "pass"; invalid Base64 throws
                    // FormatException, which Main reports.
                    Lordalix.Config.Config.Instance["password"] = Encoding.UTF8.GetString(Convert.FromBase64String(pw));
                }
            }
        }

        /// <summary>
        /// convert a string into a secure string
        /// </summary>
        private static SecureString CreatePassword(string strPassword)
        {
            // Copies each character into a SecureString for PSCredential; a null password throws
            // on the foreach.
            SecureString sStrPassword = new SecureString();
            foreach (char c in strPassword)
            {
                sStrPassword.AppendChar(c);
            }
            return sStrPassword;
        }

        public static bool CheckNullAndCount(Collection<PSObject> powershellResult)
        {
            // True only for a non-null collection holding at least one object; callers use it to
            // choose between parsing and throwing "not found".
            return (powershellResult != null) && (powershellResult.Count > 0);
        }

        public static void DebugParsePObjecttoFile(Collection<PSObject> result, string filename)
        {
        }

        /// <summary>
        /// Builds a non-SSL WS-Man connection to the server's /Powershell endpoint with the
        /// Exchange shell URI and Kerberos authentication, then opens the shared runspace. Open and
        /// operation timeouts are 180000 ms (3 minutes) and the idle timeout 240000 ms (4 minutes);
        /// at most one redirection is followed.
        /// </summary>
        public static void ConnectToExchange()
        {
            _logger.Debug("prepare connection");
            // Only user and server are logged; the password never reaches the log.
            _logger.Debug("  user:   " + (Lordalix.Config.Config.Instance["username"] as string));
            _logger.Debug("  server: " + (Lordalix.Config.Config.Instance["server"] as string));

            PSCredential sCredential = new PSCredential(Lordalix.Config.Config.Instance["username"] as string,
                            CreatePassword(Lordalix.Config.Config.Instance["password"] as string));

            WSManConnectionInfo sWSManConnInfo = new WSManConnectionInfo(false,
                                        Lordalix.Config.Config.Instance["server"] as string,
                                        Convert.ToUInt16(Lordalix.Config.Config.Instance["port"]),
                                        "/Powershell",
                                        "http://schemas.microsoft.com/powershell/Microsoft.Exchange",
                                        sCredential)
            {
                MaximumConnectionRedirectionCount = 1,
                AuthenticationMechanism = AuthenticationMechanism.Kerberos,
                OpenTimeout = 180000,
                OperationTimeout = 180000,
                IdleTimeout = 240000
            };

            // The runspace is created and the state handler attached only once; a later call just
            // reopens the existing object.
            if (Runspace == null)
            {
                _logger.Debug("creating runspace");
                Runspace = RunspaceFactory.CreateRunspace(sWSManConnInfo);
                Runspace.StateChanged += new EventHandler<RunspaceStateEventArgs>(RunspaceStateChanged);
            }
            try
            {
                _logger.Debug("opening runspace");
                Runspace.Open();
                _logger.Debug("opened runspace");
            }
            catch (System.Management.Automation.Remoting.PSRemotingTransportException)
            {
                _logger.Error("error during opening the runspace");
                ErrorMessage = @"The sensor cannot connect to the device using Remote PowerShell. 
                    Ensure that remote management is enabled on the Exchange Server and the username and password is correct. 
                    See https://kb.vendor.example/en/topic/54353 for details.";
                throw;
            }
        }

        public static void Disconnect()
        {
            // Closes only an opened runspace, so calling it after a failed connect, or twice, does
            // nothing.
            if (Runspace == null || !Runspace.RunspaceStateInfo.State.ToString().Equals("Opened"))
                return;

            try
            {
                _logger.Debug("closing runspace");
                Runspace.Close();
            }
            catch (Exception e)
            {
                _logger.Error("error during runspace close", e);
            }
        }




        /// <summary>
        /// Turns a single PowerShell object into channels: each (channel, property) tuple whose
        /// property exists yields one Result, converted according to the first Types.Units list
        /// naming it. Missing properties yield no channel. VariableStore lives only for one call
        /// and feeds later items in the same call, so tuple order matters and a property may appear
        /// only once.
        /// </summary>
        public static void ParseStatis(Collection<PSObject> psResult, Tuple<int, string>[] items)
        {
            Dictionary<string, object> StatsDictionary = new Dictionary<string, object>();
            Dictionary<string, object> VariableStore = new Dictionary<string, object>();

            // Member names are lower-cased, so lookups are case-insensitive; members differing
            // only in case keep the last value.
            if (psResult.Count == 1)
            {
                foreach (var member in psResult[0].Members)
                {
                    StatsDictionary[member.Name.ToLower()] = member.Value;
                }
            }
            else
            {
                // Zero objects and several objects both throw, with different messages.
                throw new Exception((psResult.Count > 1 ? "Ambiguous result-set, check settings" : "no result from remote system, check settings"));
            }

            foreach (var item in items)
            {
                var lookup = item.Item2.ToLower();
                if (StatsDictionary.ContainsKey(lookup))
                {
                    var res = new Result(item.Item1, 0);

                    var unit = 0;

                    // Unit codes: 1 size in bytes, 2 count, 30 to 33 booleans, 4 hours since a
                    // time, 90 text, 91 activation state, 92 content index state, 93 database
                    // status, 94 activation preference, 0 none. The first matching list wins.
                    if (Types.Units["Size"].Contains(lookup)){ unit = 1; }
                    else if (Types.Units["Count"].Contains(lookup)) { unit = 2; }
                    else if (Types.Units["BoolYesOK"].Contains(lookup)) { unit = 30; }
                    else if (Types.Units["BoolYesWarning"].Contains(lookup)) { unit = 31; }
                    else if (Types.Units["BoolNoOK"].Contains(lookup)) { unit = 32; }
                    else if (Types.Units["BoolNoState"].Contains(lookup)) { unit = 33; }
                    else if (Types.Units["timesince"].Contains(lookup)) { unit = 4; }
                    else if (Types.Units["text"].Contains(lookup)) { unit = 90; }
                    else if (Types.Units["ActivationState"].Contains(lookup)) { unit = 91; }
                    else if (Types.Units["contentindexstate"].Contains(lookup)) { unit = 92; }
                    else if (Types.Units["status"].Contains(lookup)) { unit = 93; }
                    else if (lookup.Equals("activationpreference")) { unit = 94; }

                    switch (unit)
                    {
                        case 1:
                            if (StatsDictionary.ContainsKey(lookup) && StatsDictionary[lookup] != null)
                            {
                                //["Size"].Value converted to Long after: it contains 906.1 GB (972,722,094,080 bytes)
                                Regex r = new Regex("\\((.*?) bytes\\)");
                                var match = r.Match(StatsDictionary[lookup].ToString());
                                // Takes the digits between "(" and " bytes)" and strips the
                                // commas; a value with no such part gives an empty group and
                                // Convert.ToInt64 throws FormatException.
                                res.IntValue = Convert.ToInt64(match.Groups[1].Value.Replace(",", ""));
                            }
                            else
                            {
                                res.IntValue = 0;
                            }
                            break;
                        case 2:
                            // Convert.ToInt64 maps null to 0, so a null count gives 0 instead of
                            // failing.
                            res.IntValue = Convert.ToInt64(StatsDictionary[lookup]);
                            break;
                        case 4:
                            if (StatsDictionary.ContainsKey(lookup) && StatsDictionary[lookup] != null)
                            {
                                // Hours since the stored local DateTime, rounded to two places: a
                                // backup 30 hours 15 minutes ago gives 30.25.
                                res.FloatValue = Math.Round(DateTime.Now.Subtract((DateTime)StatsDictionary[lookup]).TotalHours, 2);
                            }
                            else
                            {
                                // The outer check already ensured the key, so this branch means a
                                // null value; only lastfullbackup turns that into a warning and a
                                // note.
                                if (lookup == "lastfullbackup" && StatsDictionary[lookup] == null)
                                {
                                    ResultOutput.Text +=  " Last Full Backup property was reported as 'null'. Please check if a backup was performed.";
                                    res.Warning = true;
                                }
                                else
                                {
                                    res.FloatValue = 0;
                                }
                            }
                            break;
                        case 30:
                        case 31:
                        case 32:
                        case 33:
                            // true gives 1, false or null gives 0; strings "True"/"False" are
                            // parsed.
                            res.IntValue = Convert.ToBoolean(StatsDictionary[lookup]) ? 1 : 0;
                            break;

                        //--------------------------
                        // own states:
                        case 90:// check wich kind of message should be sent to the monitor
                            // These branches assign Text with =, replacing "Ok" and any notes
                            // added earlier.
                            switch (lookup)
                            {
                                case "activedatabasecopy":

                                    // Needs "activecopy" stored earlier in this same call by
                                    // whichever branch handled that property; otherwise the
                                    // dictionary lookup throws. Only stored values 1 or 2 report
                                    // the active copy.
                                    if (Convert.ToInt64(VariableStore["activecopy"]).Equals(1) || Convert.ToInt64(VariableStore["activecopy"]).Equals(2))
                                    {
                                        ResultOutput.Text=  "ActiveDbCopy: " + (string)StatsDictionary[lookup];
                                    }

                                    break;

                                case "contentindexerrormessage":
                                    var contenttext = (string)StatsDictionary[lookup];
                                    // An empty or missing error message leaves the text unchanged.
                                    if (!string.IsNullOrEmpty(contenttext))
                                    {
                                        ResultOutput.Text =  "Content Index Error Message: " + contenttext;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case 91:
                            // Channel values: preference 1 gives 0 when active and 2 when not; any
                            // other preference gives 3 when active and 1 when not; with no
                            // preference property, 0 active and 1 not. Only a boxed Int32 equal to
                            // 1 counts as preference 1; any other type takes the else branch.
                            var activationstate = Convert.ToBoolean(StatsDictionary[lookup]);
                            temporaryDAGActiveCopyStatus = activationstate;

                            if (StatsDictionary.Keys.Contains("activationpreference"))
                            {
                                if (StatsDictionary["activationpreference"].Equals(1))
                                {
                                    res.IntValue = activationstate ? 0 : 2;
                                }
                                else
                                {
                                    res.IntValue = activationstate ? 3 : 1;
                                }
                            }
                            else
                            {
                                res.IntValue = activationstate ? 0 : 1;
                                // On 2010 the preference comes from a second query, so its absence
                                // here is no reason for the note.
                                if (!isExchange2010)
                                    ResultOutput.Text +=  " This database is not a DAG-member";
                            }

                            // Only the first value is stored, so a repeat does not throw on Add.
                            if (!VariableStore.Keys.Contains(lookup))
                            {
                                VariableStore.Add(lookup, res.IntValue);
                            }

                            break;
                        case 92:
                            var argument = StatsDictionary[lookup];
                            // A state found in Types.ContentIndexStates gives its mapped value;
                            // any unknown state gives 2.
                            var istext = Types.ContentIndexStates.Keys.Contains(argument);
                            if (istext)
                            {// when text has been found
                                res.IntValue = Convert.ToInt64(Types.ContentIndexStates[StatsDictionary[lookup].ToString()]);
                                VariableStore.Add(lookup, res.IntValue);
                            }
                            else
                            {
                                res.IntValue = 2;
                            }

                            break;
                        case 93:
                            // A status found in Types.DbStates gives its mapped value; any unknown
                            // status gives 16.
                            var dbstate = Types.DbStates.Keys.Contains(StatsDictionary[lookup]);
                            if (dbstate)
                            {// when text has been found
                                res.IntValue = Convert.ToInt64(Types.DbStates[StatsDictionary[lookup].ToString()]);
                                VariableStore.Add(lookup, res.IntValue);
                            }
                            else
                            {
                                res.IntValue = 16;
                            }
                            break;

                        // Finds this server's activation preference in the list and scores it like
                        // the activation-state branch, using the flag stored by that branch. Any
                        // cast, parse or lookup failure lands in the catch and gives a warning
                        // with value 4.
                        case 94:
                            try
                            {
                                var APList = (StatsDictionary[lookup] as PSObject).ImmediateBaseObject;
                                ArrayList APVal = (ArrayList)APList;
                                Dictionary<string, int> DBAPrefs = new Dictionary<string, int>();
                                foreach (string Item in APVal)
                                {
                                    // Each entry is read as "[EX01, 1]": splitting on the comma
                                    // gives "[EX01" and " 1]"; dropping the first character gives
                                    // "EX01", and dropping the first and last characters gives
                                    // "1".
                                    string[] Tupel = Item.Trim().Split(',');
                                    string Server = Tupel[0].Substring(1).Trim();
                                    string ActivationPref = Tupel[1].Substring(1, (Tupel[1].Length - 2)).Trim();
                                    DBAPrefs.Add(Server, Convert.ToInt32(ActivationPref));
                                }

                                // The first label of the server argument upper-cased, e.g. ex01
                                // followed by a domain suffix gives "EX01"; parsed names are not
                                // upper-cased, so the match is case-sensitive.
                                string server = (Lordalix.Config.Config.Instance["server"] as string).Split('.')[0].ToUpper();
                                if (DBAPrefs.ContainsKey(server))
                                {
                                    var ap = DBAPrefs[server];
                                    bool activestate = temporaryDAGActiveCopyStatus;

                                    if (ap.Equals(1))
                                    {
                                        res.IntValue = activestate ? 0 : 2;
                                    }
                                    else
                                    {
                                        res.IntValue = activestate ? 3 : 1;
                                    }
                                }
                                else
                                    throw new Exception("Could not find activationpreference in parameter given.");

                            }
                            catch
                            {
                                res.Warning = true;
                                res.IntValue = 4;
                            }

                            break;
                        default:
                            VariableStore.Add(lookup, StatsDictionary[lookup]);
                            break;
                    }

                    // Runs after the unit switch for any "mounted" property holding false,
                    // whatever unit it was given.
                    if (lookup == "mounted" && StatsDictionary[lookup] != null && !Convert.ToBoolean(StatsDictionary[lookup]))
                    {
                        ResultOutput.Text +=  " The Database is currently not mounted.";
                        if (Convert.ToBoolean(Lordalix.Config.Config.Instance["remount"]))
                        {
                            // Prefers "name" and falls back to "displayname"; the mount result is
                            // not re-read, so this run still reports the database as unmounted.
                            var identity = StatsDictionary.ContainsKey("name") ? StatsDictionary["name"].ToString() : StatsDictionary["displayname"].ToString();
                            RunCommand("Mount-DataBase", new Collection<CommandParameter>() { new CommandParameter("-Identity", identity) });
                            ResultOutput.Text +=  " Trying to remount...";
                        }

                        if (Lordalix.Config.Config.Instance["unmounted"] as string == "error")
                        {
                            // Throws with the full collected Text; Main's catch then prints it as
                            // the error together with the exception text.
                            throw new Exception( ResultOutput.Text);
                        }
                        else
                            res.Warning = true;
                    }
                    
                    // Every present property adds a channel, including text ones, which keep the 0
                    // set at construction.
                    ResultOutput.Results.Add(res);

                }

            }
        }


        /// <summary>
        /// Meta mode lists the configured server when it runs Exchange 2010 or later with a hub
        /// transport, edge or client access role; work mode sums message counts over all queues
        /// into four channels. A supplied psQueueResult replaces the Get-Queue call in work mode
        /// and is overwritten in meta mode.
        /// </summary>
        public static void GetMailQueueInformation(Types.MethodTypes method, Collection<PSObject> psQueueResult = null)
        {
            if (method == Types.MethodTypes.MetaMethod)
            {
                _logger.Info("performing 'metaqueue' scan");
                _logger.Debug($"  running requests Get-ExchangeServer '{Lordalix.Config.Config.Instance["server"]}'");
                psQueueResult = RunCommand("Get-ExchangeServer", new Collection<CommandParameter> { new CommandParameter("-Identity", Lordalix.Config.Config.Instance["server"] as string) });
                
                if (CheckNullAndCount(psQueueResult))
                {
                    foreach (PSObject Item in psQueueResult)
                    {
                        Utils.LogPSObject(_logger, Item);
                        // An object is skipped only when neither its Fqdn nor its Name equals the
                        // server argument, compared case-insensitively; a null server argument
                        // skips every object.
                        if (!Item.Properties["Fqdn"].Value.ToString().ToLower().Equals(((string)Lordalix.Config.Config.Instance["server"])?.ToLower()))
                            if (!Item.Properties["Name"].Value.ToString().ToLower().Equals(((string)Lordalix.Config.Config.Instance["server"])?.ToLower()))
                                continue;

                        if ((bool)Item.Properties["IsE14OrLater"].Value)
                        {
                            if ((bool)Item.Properties["IsHubTransportServer"].Value ||
                                (bool)Item.Properties["IsEdgeServer"].Value ||
                                (bool)Item.Properties["IsClientAccessServer"].Value)
                            {
                                // Name and Id are both the server's Name; if nothing matched, no
                                // item is added and Main reports "No results returned."
                                var mitem = new Lordalix.Xml.MetaItem()
                                {
                                    Properties =
                                    {
                                        ["Name"] = Item.Properties["Name"].Value.ToString(),
                                        ["Id"] = Item.Properties["Name"].Value.ToString()
                                    }
                                };

                                MetaResultOutput.Items.Add(mitem);
                            }
                        }
                    }
                    
                }
                else
                {
                    _logger.Debug("  -> retrieved result was empty");
                    throw new Exception("The MessageQueue can only be retrieved from an ExchangeServer 2010 or later that has the Role 'HubTransport' or 'EdgeTransport' or 'ClientAccessServer'. See http://kb.vendor.example/knowledgebase/en/topic/54353 for details. ");
                }
            }
            else
            {
                var activeQueueLength = 0;
                var retryCount = 0;
                var poisonCount = 0;
                var unreachableCount = 0;
                var data = new Dictionary<int, int>();
                
                if (psQueueResult==null)
                    psQueueResult = RunCommand("Get-Queue", new Collection<CommandParameter> { });
                
                // Queue identities ending in "Poison" or "Unreachable" feed their own counters and
                // all others feed the active total. Status "Retry" is counted in addition, so
                // queues A (5, Ready), B (3, Retry) and X\Poison (2) give active 8, retry 3,
                // poison 2, unreachable 0.
                foreach (var element in psQueueResult)
                {
                    if (element.Properties["Identity"].Value.ToString().EndsWith("Poison"))
                    {
                        poisonCount = poisonCount + (int)element.Properties["MessageCount"].Value;
                    }
                    else if (element.Properties["Identity"].Value.ToString().EndsWith("Unreachable"))
                    {
                        unreachableCount = unreachableCount + (int)element.Properties["MessageCount"].Value;
                    }
                    else
                    {
                        activeQueueLength = activeQueueLength + (int)element.Properties["MessageCount"].Value;
                    }


                    if (element.Properties["Status"].Value.ToString().Equals("Retry"))
                    {
                        retryCount = retryCount + (int)element.Properties["MessageCount"].Value;
                    }
                }

                // Channels 1 to 4 are always added, even as zeros for an empty queue list, so
                // queue mode never reaches "No results returned."
                data.Add(1, activeQueueLength);
                data.Add(2, retryCount);
                data.Add(3, poisonCount);
                data.Add(4, unreachableCount);

                foreach (KeyValuePair<int, int> pair in data)
                {
                    ResultOutput.Results.Add(new Result(pair.Key, pair.Value));
                }
            }
        }


        /// <summary>
        /// Runs one cmdlet in a new pipeline on the shared runspace, so ConnectToExchange must have
        /// opened it first. Parameters without a value act as switches, like "-status".
        /// </summary>
        public static Collection<PSObject> RunCommand(string command, Collection<CommandParameter> parameters) {
            Collection<PSObject> result;
            try
            {
                _logger.Debug("Running command: '" + command + "'");
                var pscommand = new Command(command);
                // A null or empty collection runs the cmdlet with no arguments.
                if (parameters != null && parameters.Count > 0)
                {
                    foreach (var item in parameters)
                    {
                        pscommand.Parameters.Add(item);
                        _logger.Debug(string.Format("Parameters Name: '{0}' Value: '{1}'", item.Name, item.Value));
                    }
                }
                var pipeline = Runspace.CreatePipeline();
                pipeline.Commands.Add(pscommand);

                result = pipeline.Invoke();

                
                _logger.Debug("- results begin");
                foreach (PSObject Item in result)
                {
                    Utils.LogPSObject(_logger, Item);
                }
                _logger.Debug("- results end");
            }
            catch (RemoteException)
            {
                _logger.Error("Error in RunCommand " + command);
                ErrorMessage = "The sensor was able to connect to the device using Remote PowerShell but could not retrieve access to Remote Exchange Management Shell. Ensure that remote management is enabled on the Exchange Server and the user has sufficient rights. See https://kb.vendor.example/en/topic/54353 for details. ";
                throw;
            }
            return result;
        }



        /// <summary>
        /// Helper to get the Database for an mailboxGuid / Get-MailboxDatabase is necesarry because the GetMailboxStatistics does not contains Database information for 2010
        /// </summary>
        public static Collection<PSObject> GetMailboxDatabase(string mailboxGuid, Collection<PSObject> result = null)
        {
            // Filters a mailbox-database list down to objects whose guid string equals the
            // argument; no match gives an empty collection, which callers treat as "not found". A
            // supplied result skips the query.
            Collection<PSObject> database = new Collection<PSObject>();

            if (result == null)
            {
                result = RunCommand("Get-MailboxDatabase", new Collection<CommandParameter> { new CommandParameter("-server", Lordalix.Config.Config.Instance["server"] as string), new CommandParameter("-status") });
            }

            foreach (PSObject Item in result)
            {
                // The property indexer on PSObject ignores case, so "guid" finds Guid.
                if (Item.Properties["guid"] != null && Item.Properties["guid"].Value.ToString() == mailboxGuid)
                {
                    database.Add(Item);
                }
            }

            return database;
        }



        /// <summary>
        /// Get detected Exchange version to detect exchage 2010 or not
        /// </summary>
        public static void GetExchangeProductVersion(Collection<PSObject> result = null)
        {
            // With no supplied result every Exchange server returned by Get-ExchangeServer is
            // checked.
            if (result == null) {
                _logger.Info("running 'Get-ExchangeServer'");
                result = RunCommand("Get-ExchangeServer", new Collection<CommandParameter> { });} 
            if (!CheckNullAndCount(result))
            {
                // An empty server list is treated as Exchange 2010.
                _logger.Info("  result is empty -> Exchange2010");
                isExchange2010 = true;
                return;
            }

            foreach (PSObject Item in result)
            {
                Utils.LogPSObject(_logger, Item);
                //ExchangeLegacy (2010 and earlier):  AdminDisplayVersion: Version 14.0 (Build 427.0)
                //ExchangeODataOnline (Exchange 2013 and later online):  AdminDisplayVersion: Version 15.0 (Build 787.7)
                //ExchangeOfflineOnPremises (Exchange 2013 and later on-premises):  AdminDisplayVersion: Version 15.1 (Build 913.22)
                if (!isExchange2010)
                {
                    // Effectively entered whenever AdminDisplayVersion is present; skipped only
                    // when both version flags are present and false and AdminDisplayVersion is
                    // absent.
                    if (Item.Properties["IsE14OrLater"] == null ||
                        !Item.Properties["IsE14OrLater"].Value.Equals(false) ||
                        Item.Properties["IsE15OrLater"] == null ||
                        !Item.Properties["IsE15OrLater"].Value.Equals(false) ||
                        Item.Properties["AdminDisplayVersion"] != null)
                    {
                        // "Version 15.1 (Build 913.22)" splits into "Version", "15.1", ... and
                        // gives major 15, so not 2010; "Version 14.3 ..." gives 14 and sets the
                        // flag.
                        var versionNumber = Item.Properties["AdminDisplayVersion"].Value.ToString().Split(' ');
                        if (versionNumber.Length > 1)
                        {
                            int productVersionMajorNr = 0;
                            try
                            {
                                productVersionMajorNr = int.Parse(versionNumber[1].Split('.')[0]);
                            }
                            catch (FormatException e)
                            {
                                _logger.Error("Cannot parse AdminDisplayVersion " + e.Message);
                            }
                            // A parse failure leaves 0, which counts as 2010. Once any object sets
                            // the flag, later objects are no longer checked.
                            isExchange2010 = productVersionMajorNr < 15;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// helper funktion to convert an uri based Identity into a unique EntryID
        /// </summary>
        public static void ConvertIdentitytoEntryID(Config unittestConfig = null, Collection<PSObject> unittestPsObjects = null)
        {
            // The optional arguments let a config and object list be supplied directly, in which
            // case no cmdlet is run.
            Config config = (unittestConfig != null) ? unittestConfig : Config.Instance;

            var identity = config["Object"].ToString();

            Collection<PSObject> result = null;
            if (unittestPsObjects == null) {
                result = RunCommand("Get-PublicFolder", new Collection<CommandParameter> { new CommandParameter("-Recurse") });}

            // Matches Identity exactly against the Object path; the last match wins, and with no
            // match Object keeps its path.
            foreach (PSObject Item in (unittestPsObjects ?? result))
            {
                if (Item.Properties["Identity"].Value.ToString() == identity)
                {
                    config["Object"] = Item.Properties["EntryID"].Value;
                }
            }
        }

        
    }
}
