/*
 * Connects to the viewer service over a named pipe, and launches the login executable when the
 * first connection fails. The constructor reads the executable path and pipe address from
 * Login.config beside the running assembly. Connect then tries up to three times, starts the
 * process at most once, and forwards each line the process writes through CredentialsEvent. The
 * last client created is kept so that Shutdown and IsConnectionAlive can use it.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Rad.RPCBroker.Common.Network;

namespace Rad.RPCBroker.Common.Client
{
    public class ViewerServiceExternal : IViewerService
    {
        private ViewerServiceClient _ViewerServiceClient = null;

        private object _SyncLock = new object();

        private string _ViewerPath;
        private string _ViewerUri;

        /// <summary>
        /// Receives every non-null line the launched process writes to standard output or standard
        /// error, raised from the asynchronous read handlers rather than from the caller of
        /// Connect.
        /// </summary>
        public Action<string> CredentialsEvent;

        public ViewerServiceExternal()
        {
            // ReadConfigurationSection returns null on any failure, so a missing or bad
            // Login.config fails here with a ConfigurationErrorsException.
            LoginConfigurationSection loginConfig = ReadConfigurationSection();
            if (loginConfig == null)
            {
                throw new ConfigurationErrorsException("The loginConfig section of Login.config could not be read");
            }
            _ViewerPath = loginConfig.ViewerPath;
            _ViewerUri = loginConfig.ViewerUri;
        }

        public void Connect()
        {
            // The lock keeps concurrent Connect calls from replacing or aborting each other's
            // client.
            lock (_SyncLock)
            {
                //set maximum trials to start a process and connect 
                int maxConnectAttempts = 3;
                int connectAttempts = 0;
                bool wasClientConnected = false;
                bool wasProcessRun = false;
                // Example: attempt 1 fails, so the process runs and exits; attempt 2 connects and
                // the loop ends. If all three attempts fail, the method returns without throwing
                // and the field holds the last unconnected client.
                do
                {
                    try
                    {
                        // A new client is created each try; the earlier one is aborted first.
                        if (_ViewerServiceClient != null)
                        {
                            _ViewerServiceClient.Abort();
                        }
                        _ViewerServiceClient = new ViewerServiceClient(_ViewerUri);
                        _ViewerServiceClient.Connect();
                        wasClientConnected = true;
                    }
                    catch (Exception)
                    {
                        // The process is started only after the first failure; later failures just
                        // retry the connection.
                        if (wasProcessRun == false)
                        {
                            // The pipe address reaches the child through the Uri environment
                            // variable, and the child runs from its own directory so that its
                            // relative paths resolve there.
                            using (Process process = Process.Start(
                                    new ProcessStartInfo
                                    {
                                        FileName = _ViewerPath,
                                        UseShellExecute = false,
                                        RedirectStandardError = true,
                                        RedirectStandardOutput = true,
                                        RedirectStandardInput = true,
                                        WorkingDirectory = System.IO.Path.GetDirectoryName(_ViewerPath),
                                        EnvironmentVariables = { { "Uri",_ViewerUri } }
                                    }
                            ))
                            {
                                using (System.Threading.ManualResetEvent mreOut = new System.Threading.ManualResetEvent(false))
                                using (System.Threading.ManualResetEvent mreErr = new System.Threading.ManualResetEvent(false))
                                {

                                    // A null Data value marks the end of that stream and sets the
                                    // event; every other line goes to CredentialsEvent.
                                    process.OutputDataReceived += (o, e) => { if (e.Data == null) mreOut.Set(); else CredentialsEvent(e.Data); };
                                    process.BeginOutputReadLine();

                                    process.ErrorDataReceived += (o, e) => { if (e.Data == null) mreErr.Set(); else CredentialsEvent(e.Data); };
                                    process.BeginErrorReadLine();

                                    process.StandardInput.Close();
                                    process.WaitForExit();

                                    // Both end-of-stream events are awaited so that every line has
                                    // passed to CredentialsEvent before the events are disposed
                                    // and the next attempt runs.
                                    mreOut.WaitOne();
                                    mreErr.WaitOne();
                                }

                            }
                            wasProcessRun = true;
                        }
                    }
                    connectAttempts++;
                } while (!wasClientConnected && connectAttempts < maxConnectAttempts);
            }
        }

        public void Shutdown()
        {
            if (_ViewerServiceClient != null)
            {
                _ViewerServiceClient.Shutdown();
            }
        }

        /// <summary>
        /// Reports false when no client exists or its Connect throws.
        /// </summary>
        public bool IsConnectionAlive()
        {
            try
            {
                if (_ViewerServiceClient != null)
                {
                    // Calling Connect over the existing channel serves as the liveness probe; a
                    // fault lands in the catch and yields false.
                    _ViewerServiceClient.Connect();
                }
                return _ViewerServiceClient != null;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public string ViewerPath
        {
            get
            {
                return _ViewerPath;
            }
            set
            {
                _ViewerPath = value;
            }
        }

        /// <summary>
        /// Looks for Login.config in the executing assembly's directory. A missing file, an
        /// unreadable file, or a loginConfig section that is absent or of another type all produce
        /// null, and any exception message is written to the console.
        /// </summary>
        private LoginConfigurationSection ReadConfigurationSection()
        {
            try
            {
                string filePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Login.config");
                if (!System.IO.File.Exists(filePath))
                {
                    throw new ArgumentException("Config file does not exist");
                }
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = filePath;
                return ConfigurationManager.OpenMappedExeConfiguration(
                    fileMap, ConfigurationUserLevel.None).GetSection("loginConfig") as LoginConfigurationSection;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return null;
        }
    }
}
