/*
 * Connects this process to a helper program over a named pipe and forwards broker calls to it. The
 * constructor reads the helper's path and pipe address from CalreVelLogin.config and fixes the
 * address to the current session. Connect tries the pipe up to five times, starts the helper once
 * after the first failure and waits for it to print "Ready". Channel events go through
 * FireCommunicationState, which reports states to CommunicationStateEvent. On a fault it also
 * drops the client, so the lazy CalreVelService property builds a new one on next use.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using CalreVel.Broker.Common.Context;
using CalreVel.Broker.Common.Network;
using Process = System.Diagnostics.Process;

namespace CalreVel.Broker.Common.Client
{
    public class CalreVelViewerServiceExternal : ICalreVelViewerService
    {

        /// <summary>
        /// Null until first use, and set back to null after a fault or a shutdown; all access goes
        /// through CalreVelService.
        /// </summary>
        private CalreVelViewerServiceClient _ViewerServiceClient;

        /// <summary>
        /// Creates the client on demand and hooks its channel events, so each new client reports
        /// Opened, Faulted and Closed through FireCommunicationState.
        /// </summary>
        private CalreVelViewerServiceClient CalreVelService
        {
            get
            {
                if (_ViewerServiceClient == null)
                {
                    _ViewerServiceClient = new CalreVelViewerServiceClient(_ViewerUri);
                    _ViewerServiceClient.InnerChannel.Closed += InnerChannel_Closed;
                    _ViewerServiceClient.InnerChannel.Faulted += InnerChannel_Faulted;
                    _ViewerServiceClient.InnerChannel.Opened += InnerChannel_Opened;
                }
                return _ViewerServiceClient;
            }
        }

        private string _ViewerPath;
        private string _ViewerUri;
        /// <summary>
        /// Serializes concurrent Connect calls; no other member takes this lock.
        /// </summary>
        private object _SyncLock = new object();
        public CalreVelViewerServiceExternal()
        {
            CalreVelLoginConfigurationSection configurationSection = ReadConfigurationSection();
            if (configurationSection == null)
            {
                throw new ConfigurationErrorsException("The loginConfig section of CalreVelLogin.config could not be read");
            }

            _ViewerPath = configurationSection.ViewerPath;
            _ViewerUri = configurationSection.ViewerUri;

            int sesisonId = System.Diagnostics.Process.GetCurrentProcess().SessionId;
            _ViewerUri = _ViewerUri.Replace("{id}", sesisonId.ToString());

        }

        /// <summary>
        /// Receives Opened at any time, but Faulted or Closed only while IsConnected is true.
        /// </summary>
        public Action<CommunicationState> CommunicationStateEvent { get; set; }

        public void Connect()
        {
            lock (_SyncLock)
            {
                // Counts attempts; the loop stops after a success or after the fifth try. Example:
                // the first try fails, the helper starts, the second try succeeds, and Count ends
                // at 2.
                int Count = 0;
                
                IsConnected = false;

                // Ensures the helper is launched at most once per Connect, even if later attempts
                // also fail.
                bool started = false;
                do
                {
                    
                    try
                    {
                        CalreVelService.Connect();
                        IsConnected = true;
                    }
                    catch (Exception)
                    {
                        if (!started)
                        {
                            // The helper gets the session-specific pipe address in its "Uri"
                            // environment variable and runs in its own folder.
                            Process process = Process.Start(new ProcessStartInfo
                            {
                                FileName = _ViewerPath,
                                UseShellExecute = false,
                                RedirectStandardError = true,
                                RedirectStandardOutput = true,
                                RedirectStandardInput = true,
                                WorkingDirectory = Path.GetDirectoryName(_ViewerPath),
                                EnvironmentVariables = { { "Uri", _ViewerUri } }
                            });

                            try
                            {
                                using (var mreOut = new System.Threading.ManualResetEvent(false))
                                {
                                    // Signals once the helper writes a line that is exactly
                                    // "Ready".
                                    process.OutputDataReceived += (o, e) =>
                                    {
                                        if ((e.Data != null) && (e.Data == "Ready"))
                                        {
                                            mreOut.Set();
                                        }
                                    };
                                    process.BeginOutputReadLine();
                                    // Its error output is read and dropped, so the helper never
                                    // blocks on a full pipe.
                                    process.BeginErrorReadLine();
                                    // Closing its input at once means the helper sees end of input
                                    // if it reads from it.
                                    process.StandardInput.Close();
                                    // Waits for the helper to print "Ready", or to exit without it.
                                    while (!mreOut.WaitOne(100) && !process.HasExited) { }
                                }
                            }
                            finally
                            {
                                if (process != null)
                                {
                                    // Disposing the Process object only releases the handle; the
                                    // helper keeps running.
                                    process.Dispose();
                                }
                            }
                            started = true;
                        }
                    }
                    // Once the helper has been started, a failed attempt just counts and retries
                    // at once, with no delay.
                    Count++;
                } while (!IsConnected && Count < 5);
                
            }

        }

        private void InnerChannel_Opened(object sender, EventArgs e)
        {
            FireCommunicationState(CommunicationState.Opened);
        }

        private void InnerChannel_Faulted(object sender, EventArgs e)
        {
            FireCommunicationState(CommunicationState.Faulted);
        }

        private void InnerChannel_Closed(object sender, EventArgs e)
        {
            FireCommunicationState(CommunicationState.Closed);
        }

        /// <summary>
        /// On a fault the client is closed, or aborted if closing throws, and the field is cleared
        /// so the next call builds a new client.
        /// </summary>
        private void FireCommunicationState(CommunicationState state)
        {
            try
            {
                if (state == CommunicationState.Faulted)
                {
                    CalreVelService.Close();
                    this._ViewerServiceClient = null;

                }
            }
            catch (Exception)
            {
                CalreVelService.Abort();
                this._ViewerServiceClient = null;
            }
            finally
            {
                // Passes Opened on even before Connect has set IsConnected, because the channel
                // opens during the first call; other states are dropped unless connected.
                if (((!this.IsConnected) && (state == CommunicationState.Opened)) || this.IsConnected)
                {
                    if (CommunicationStateEvent != null)
                    {
                        CommunicationStateEvent(state);
                    }
                }
            }
        }

        public void Shutdown()
        {
            // Tells the helper to shut down and then closes and drops the channel, only if Connect
            // succeeded; the next Connect opens a new one.
            if (CalreVelService != null && IsConnected)
            {
                CalreVelService.Shutdown();
                CalreVelService.Close();
                this._ViewerServiceClient = null;
                IsConnected = false;
            }               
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
        /// Set only by Connect and Shutdown; a channel fault does not clear it.
        /// </summary>
        public bool IsConnected { get; set; }

        private CalreVelLoginConfigurationSection ReadConfigurationSection()
        {
            try
            {
                // CalreVelLogin.config is read from this assembly's folder, not from the
                // application's own config file.
                string configFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "CalreVelLogin.config");
                if (!System.IO.File.Exists(configFilePath))
                {
                    throw new System.ArgumentException("Config file does not exist");
                }
                // "as" yields null if loginConfig is missing or of another type, and the
                // constructor then throws.
                return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configFilePath }, ConfigurationUserLevel.None).GetSection("loginConfig") as CalreVelLoginConfigurationSection;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // On any failure the message goes to the console and null is returned; the constructor
            // then throws.
            return null;
        }

        /// <summary>
        /// Sends the connection parameters to the helper, and the helper's reply fills loginContext
        /// through the ref parameter; channel errors reach the caller.
        /// </summary>
        public void Login(Context.CalreVelBrokerConnectionParam connectionParam, ref Context.CalreVelLoginContext loginContext)
        {
            if (CalreVelService != null)
            {
                CalreVelService.Login(connectionParam, ref loginContext);
            }
        }

        /// <summary>
        /// Forwards one broker request and receives its reply text in rpcResponse.
        /// </summary>
        public void GetResponse(Context.CalreVelBrokerReqContext rpcRequest, ref string rpcResponse)
        {
            if (CalreVelService != null)
            {
                CalreVelService.GetResponse(rpcRequest, ref rpcResponse);
            }
        }

        /// <summary>
        /// Asks the helper to encrypt or decrypt text, as isEncrypt chooses, and returns the result
        /// in output.
        /// </summary>
        public void GetCryptoText(string text, bool isEncrypt, ref string output)
        {
            if (CalreVelService != null)
            {
                CalreVelService.GetCryptoText(text, isEncrypt, ref output);
            }
        }
    }
}
