/*
 * Gives COM clients an RPC gateway that sends each call one of two ways, chosen by UseBroker:
 * through a broker login process reached via CalreVelViewerServiceExternal, or through an HTTP
 * passthrough service reached via VixClient. On the broker path, Launch must run first because it
 * stores the login context that Authenticate reads later. On the other path, UserContext and
 * ServerContext must be set before the first Execute or Authenticate. Most failures are passed to
 * FireErrorLog and come back as empty, null or false results instead of exceptions.
 */
using NLog;
using Rad.DotNetCtrls.Common;
using Rad.RPCBroker.Common.Client;
using CalreVel.Broker.Common.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.ServiceModel;
using System.Management;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Rad.RPCBroker
{
	[ComVisible(true)]
	[Guid("52E122E3-C834-4000-915E-D1951BE5FF9B")]
	[ComDefaultInterface(typeof(IRPCBrokerCom2))]
	[ComSourceInterfaces(typeof(IRPCBrokerCom2Events))]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	public class RPCBrokerCom2 : IRPCBrokerCom2
	{
		#region Variable Declaration

		private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// These are shared by all instances and change only while trace logging is on.
		/// responseCounter numbers the calls, and prevResponseId holds the number of the last call
		/// started, so if a new call starts and finds them equal, the previous call has not
		/// completed yet.
		/// </summary>
		private static int responseCounter = 1;
		private static int prevResponseId = 0;
		/// <summary>
		/// Raised by FireErrorLog with each error message as well as the error log, so COM clients
		/// can see failures that the methods otherwise swallow.
		/// </summary>
		public event LogEventHandler Log;
		private ViewerServiceExternal viewerService;
		private CalreVelViewerServiceExternal calreVelViewerService;
		private VixClient vixClient;

		[ComVisible(true)]
		public UserContext UserContext { get; set; }

		[ComVisible(true)]
		public ServerContext ServerContext { get; set; }

		[ComVisible(true)]
		public LoginContext LoginContext { get; set; }

		[ComVisible(true)]
		public bool UseBroker { get; set; }

		/// <summary>
		/// Optional. When it is null, the broker login gets a null connection parameter. A
		/// CommunicationException during launch creates one and may fill in its server and port
		/// from BrokerIniFile.
		/// </summary>
		[ComVisible(true)]
		public BrokerConnParam ConnParam { get; set; }

		/// <summary>
		/// Set only by a successful LaunchCalreVelRad and read by AuthenticateCalreVel, so it is
		/// null until then.
		/// </summary>
		[ComVisible(false)]
		private CalreVel.Broker.Common.Context.CalreVelLoginContext CalreVelLoginContext { get; set; }

		#endregion Variable Declaration

		#region Constructor & Destructor

		public RPCBrokerCom2()
		{
            LogUtil.Init("Rad.RPCBroker.config");
		}

		/// <summary>
		/// Calls Shutdown, which only acts when UseBroker is set and a broker viewer service was
		/// already created.
		/// </summary>
		~RPCBrokerCom2()
		{
			Shutdown();
		}

		#endregion Constructor & Destructor
		#region Fire Events

		[ComVisible(false)]
		public delegate void LogEventHandler(string message);
		[ComVisible(false)]
		private void FireErrorLog(string message)
        {
            if (Log != null)
            {
                Log(message);
            }
            _Logger.Error(message);
        }
        #endregion Fire Events

        #region Read RPC File

        private string ReadFile(string fileName)
        {
            var path = AppDomain.CurrentDomain.BaseDirectory + "\\" + @"TestData\" + fileName + ".txt";
            // assign path
            if (!File.Exists(path))
            {
                return string.Format("Failed to get the RPC file path: {0}", path);
            }
            return File.ReadAllText(path, System.Text.Encoding.UTF8);
        }

        #endregion

        #region ISixClient Methods

        [ComVisible(false)]
		private string GetIsixResponse(RPCBrokerContext rpcContext)
		{
			try
			{
				if (rpcContext == null)
				{
					throw new NullReferenceException("RPCBrokerContext is invalid. Please provide the valid RPCBrokerContext");
				}

				if (!IsValidContext()) return string.Empty;

				return GetClient().GetResponse(rpcContext);
			}
			catch (Exception ex)
			{
				FireErrorLog("GetIsixResponse => " + ex.Message);
			}
			return string.Empty;
		}
		/// <summary>
		/// Created once from the contexts current at first use. Later assignments to UserContext or
		/// ServerContext do not reach the cached client.
		/// </summary>
		private VixClient GetClient()
		{
			if (vixClient == null)
			{
				vixClient = new VixClient(this.UserContext, this.ServerContext);
			}
			return vixClient;
		}

		/// <summary>
		/// Throws inside its own try only so the catch can log the message with the GetResponse
		/// prefix and return false. It never throws to the caller.
		/// </summary>
		private bool IsValidContext()
		{
			try
			{
				if (this.UserContext == null)
				{
					throw new NullReferenceException("UserContext is invalid. Please provide the valid UserContext");
				}

				if (this.ServerContext == null)
				{
					throw new NullReferenceException("ServerContext is invalid. Please provide the valid ServerContext");
				}

				return true;
			}
			catch (Exception ex)
			{
				FireErrorLog("GetResponse => " + ex.Message);
			}
			return false;
		}

		#endregion ISixClient Methods

		#region Connection Methods

		/// <summary>
		/// Handles one "Key:Value" line from the login viewer service. Keys match exactly and
		/// case-sensitively. Unknown keys are ignored, and so is any line that does not split into
		/// exactly two parts, such as a value containing a colon. Example: "Port number:9200" sets
		/// PortNumber to 9200, while a non-numeric port makes Convert.ToInt32 throw.
		/// </summary>
		private void onCredentialsEvent(string output)
		{
			var outputs = output.Split(':');
			if (outputs != null && outputs.Length == 2)
			{
				switch (outputs[0])
				{
					case "Access":
						this.LoginContext.AccessCode = outputs[1];
						break;

					case "Verify":
						this.LoginContext.VerifyCode = outputs[1];
						break;

					case "Host name":
						this.LoginContext.HostName = outputs[1];
						break;

					case "Port number":
						this.LoginContext.PortNumber = Convert.ToInt32(outputs[1]);
						break;

					case "Site number":
						this.LoginContext.SiteNumber = outputs[1];
						break;

					case "Division":
						this.LoginContext.Division = outputs[1];
						break;
				}
			}
		}
		#endregion

		#region CalreVel Broker Methods

		[ComVisible(true)]
		public void Execute(RPCBrokerContext rpcContext, out string output)
		{
			output = this.UseBroker
					? GetCalreVelBrokerResponse(rpcContext)
					: GetIsixResponse(rpcContext);
		}

		[ComVisible(true)]
		public void Authenticate(RPCBrokerContext rpcContext, out UserDataContext userData)
		{
			userData = this.UseBroker
					? AuthenticateCalreVel()
					: AuthenticateIsix(rpcContext);
		}

		[ComVisible(false)]
		public bool AuthenticateBroker(RPCBrokerContext rpcContext)
		{
			try
			{
				if (!IsValidContext())
					return false;

				var response = GetClient().GetResponse(rpcContext);
				if (string.IsNullOrEmpty(response)) return false;
				return true;
			}
			catch (Exception ex)
			{
				FireErrorLog("AuthenticateBroker => " + ex.Message);
			}
			return false;
		}

		[ComVisible(true)]
		public void Launch(out bool isLogin)
		{
			isLogin = this.UseBroker
					? LaunchCalreVelRad()
					: LaunchCustomRadLogin();
		}
		[ComVisible(true)]
		public void GetCryptoText(string text, bool isEncrypt, out string output)
		{
			output = this.UseBroker
					? GetDelphiUtilsCryptoText(text, isEncrypt)
					: string.Empty;
		}
		[ComVisible(false)]
		private bool LaunchCustomRadLogin()
		{
			var sucessStatus = false;
			try
			{
				// Check whether login path exist if not create link to exe file
				if (!File.Exists(CusVRadViewerService.ViewerPath))
					CusVRadViewerService.ViewerPath = string.Format("{0}Rad.CalreVel.Login\\Rad.CalreVel.Login.exe", AppDomain.CurrentDomain.BaseDirectory);
                
				// assign login context parameters
				this.LoginContext = new LoginContext
				{
					AccessCode = string.Empty,
					VerifyCode = string.Empty,
					HostName = string.Empty,
					PortNumber = 0,
					SiteNumber = string.Empty,
					Division = string.Empty
				};

				// Removing the handler before adding it keeps a single subscription across
				// repeated launches.
				CusVRadViewerService.CredentialsEvent -= onCredentialsEvent;
				CusVRadViewerService.CredentialsEvent += onCredentialsEvent;
				CusVRadViewerService.Connect();

				// Only credentials delivered before Connect returns are seen here. All five text
				// fields must be non-empty; PortNumber is not checked, so a port of 0 still
				// passes.
				if (!(string.IsNullOrEmpty(this.LoginContext.AccessCode) ||
						string.IsNullOrEmpty(this.LoginContext.VerifyCode) ||
						string.IsNullOrEmpty(this.LoginContext.HostName) ||
						string.IsNullOrEmpty(this.LoginContext.SiteNumber) ||
						string.IsNullOrEmpty(this.LoginContext.Division)))
				{
					sucessStatus = true;
				}
			}
			catch (Exception ex)
			{
				FireErrorLog("LaunchCustomRadLogin => " + ex.Message);
			}
			return sucessStatus;
		}
		private ViewerServiceExternal CusVRadViewerService
		{
			get
			{
				if (this.viewerService == null)
					this.viewerService = new ViewerServiceExternal();
				return this.viewerService;
			}
		}
		/// <summary>
		/// Created on first use. The state handler is attached once, at creation, and only logs the
		/// Opened, Faulted and Closed transitions.
		/// </summary>
		private CalreVelViewerServiceExternal VRadViewerService
		{
			get
			{
				if (this.calreVelViewerService == null)
				{
					this.calreVelViewerService = new CalreVelViewerServiceExternal();
					this.calreVelViewerService.CommunicationStateEvent += ((state) =>
					{
						switch (state)
						{
							case CommunicationState.Opened:
								_Logger.Info("CalreVel.Broker.Login.Bridge => ICalreVelViewerService is opened successfully to communicate between Rad and .Net CalreVel Broker Login.");
								break;

							case CommunicationState.Faulted:
								_Logger.Error("CalreVel.Broker.Login.Bridge => ICalreVelViewerService connection is faulted.");
								break;

							case CommunicationState.Closed:
								_Logger.Info("CalreVel.Broker.Login.Bridge => ICalreVelViewerService connection is closed.");
								break;
						}
					});
				}
				return this.calreVelViewerService;
			}
		}
		/// <summary>
		/// Kills the process only when its owner SID string matches the current process's owner, so
		/// login processes owned by other accounts keep running.
		/// </summary>
		private void KillRunningProcess(Process process)
		{
			var currentProcessInfo = GetProcessInfoByPID(Process.GetCurrentProcess().Id);
			var runningProcessInfo = GetProcessInfoByPID(process.Id);
			if (string.Compare(currentProcessInfo, runningProcessInfo) == 0)
			{
				process.Kill();
			}
		}
		[ComVisible(false)]
		public string GetProcessInfoByPID(int processId)
		{
			string identity = string.Empty;
			try
			{
				using ManagementObjectSearcher processList = new ManagementObjectSearcher("Select * from Win32_Process Where ProcessID  = \"" + processId.ToString() + "\"");
				using ManagementObjectCollection processes = processList.Get();
				foreach (ManagementObject mo in processes)
				{
					String[] owner = new String[] { string.Empty };
					if (Convert.ToInt32(mo.InvokeMethod("GetOwnerSid", owner)) == 0)
					{
						identity = owner[0];
						break;
					}
				}
			}
			catch
			{
				return identity;
			}
			return identity;
		}
		[ComVisible(false)]
		private bool LaunchCalreVelRad()
		{
			var sucessStatus = false;
			const int MAX_RETRY = 5;
			var retryCount = 0;
			while (true)
			{
				try
				{
					// Check whether login path exist if not create link to exe file
					if (!File.Exists(VRadViewerService.ViewerPath))
						VRadViewerService.ViewerPath = string.Format("{0}CalreVel.Broker.Login\\CalreVel.Broker.Login.exe", AppDomain.CurrentDomain.BaseDirectory);

					// GetProcessesByName returns an empty array when nothing matches, so the
					// ForEach then does nothing.
					Process[] runningProcesses = Process.GetProcessesByName("CalreVel.Broker.Login");
					if (runningProcesses != null)
					{
						runningProcesses.ToList().ForEach((item) =>
						{
							KillRunningProcess(item);
						});
					}
					CalreVel.Broker.Common.Context.CalreVelLoginContext calreVelLoginContext = null;
					VRadViewerService.Connect();
					if (!VRadViewerService.IsConnected)
					{
						FireErrorLog("Failed to connect ");
						return false;
					}
					CalreVel.Broker.Common.Context.CalreVelBrokerConnectionParam brokerConnParam = null;
					if (this.ConnParam != null)
					{
						brokerConnParam = new CalreVel.Broker.Common.Context.CalreVelBrokerConnectionParam
						{
							Server = ConnParam.Server,
							Port = ConnParam.PortNumber,
							SecurityToken = ConnParam.SecurityToken,
							BrokerKeepAliveRPCName = this.ConnParam.BrokerKeepAliveRPCName,
							BrokerKeepAliveInterval = this.ConnParam.BrokerKeepAliveInterval
						};
						if (_Logger.IsTraceEnabled)
						{
							_Logger.Trace(string.Format("Connection parameter is: S: {0}, P: {1}", brokerConnParam.Server, brokerConnParam.Port));
						}
					}
					// Login fills calreVelLoginContext by reference. A null context or a context
					// that is not connected counts as failure and shuts the service down.
					VRadViewerService.Login(brokerConnParam, ref calreVelLoginContext);
					if (calreVelLoginContext == null || !calreVelLoginContext.Connected)
					{
						FireErrorLog("Failed to login");
						Shutdown();
						return sucessStatus;
					}
					// On success, the server, port, site and division are copied into LoginContext
					// with empty access and verify codes.
					this.CalreVelLoginContext = calreVelLoginContext;
					sucessStatus = calreVelLoginContext.Connected;
					this.LoginContext = new LoginContext
					{
						AccessCode = string.Empty,
						VerifyCode = string.Empty,
						HostName = calreVelLoginContext.Server,
						PortNumber = calreVelLoginContext.Port,
						SiteNumber = calreVelLoginContext.SiteNumber,
						Division = calreVelLoginContext.Division
					};
					break; // if no exception then return
				}
				// Handle FaultException or TimeoutException or CommunicationObjectFaultedException etc. 
				catch (CommunicationException ex)
				{
					// The broker server and port from BrokerIniFile replace ConnParam's values
					// only when both are present. Example: when retryCount is 4, this logs
					// "Reconnecting Broker (5/5)", and the next failure breaks out with
					// sucessStatus still false.
					if (retryCount < MAX_RETRY)
					{
						_Logger.Error(ex.Message);
						if (this.ConnParam == null)
						{
							this.ConnParam = new BrokerConnParam();
						}
						string brokerServer = string.Empty;
						string brokerPort = string.Empty;

						BrokerIniFile.Instance.Get(out brokerServer, out brokerPort);

						if (!(String.IsNullOrEmpty(brokerServer) || String.IsNullOrEmpty(brokerPort)))
						{
							ConnParam.Server = brokerServer;
							ConnParam.PortNumber = int.Parse(brokerPort);
						}
						retryCount++; // increment count by 1;
						_Logger.Info(string.Format("Reconnecting Broker ({0}/{1})", retryCount, MAX_RETRY));
						continue;// continue to connect the broker;
					}
					break; // exit after retrying for 5 times
				}
				// Handle Generic or other exceptions
				catch (Exception ex)
				{
					FireErrorLog("LaunchCalreVelRad => " + ex.Message);
					break; // exit after unhandled expection
				}
				finally
				{
					// Runs after every attempt, including ones ended by continue, return or break.
					// The catch block's Get therefore always happens before that attempt's Clear.
					BrokerIniFile.Instance.Clear();
				}
			}
			return sucessStatus;
		}

		/// <summary>
		/// Uses the field rather than VRadViewerService, so it never creates a service just to shut
		/// it down. Errors are only logged, never thrown.
		/// </summary>
		private void Shutdown()
		{
			try
			{
				if (this.UseBroker)
				{
					calreVelViewerService?.Shutdown();
				}
			}
			catch (Exception ex)
			{
				FireErrorLog("Shutdown => " + ex.Message);
			}
		}

		/// <summary>
		/// Expects a reply shaped like "head|line1\n...". The first line after the first "|" is
		/// split on "^" and must have at least five fields. Example: "x|42^N^a^b^c" gives Duz 42,
		/// Name N and an empty Division, because field 7 is read only when there are eight or more
		/// fields. Port and Server come from ServerContext.
		/// </summary>
		private UserDataContext AuthenticateIsix(RPCBrokerContext rpcContext)
		{
			UserDataContext userData = null;
			try
			{
				if (!IsValidContext()) return userData;
				
				var result = GetClient().GetResponse(rpcContext);
				if (string.IsNullOrEmpty(result)) return userData;
				
				var outputs = result.Split('|');
				if (outputs == null || outputs.Length < 2) return userData;
				
				var infos = outputs[1].Split('\n');
				if (infos == null || infos.Length == 0) return userData;
				
				var userInfo = infos[0].Split('^');
				if (userInfo == null || userInfo.Length < 5) return userData;
				
				userData = new UserDataContext
				{
					Duz = userInfo[0],
					Name = userInfo[1],
					Division = userInfo.Length > 7 ? userInfo[7] : string.Empty,
					Port = this.ServerContext.Port.ToString(),
					Server = this.ServerContext.HostName,
					IsConnected = true
				};
			}
			catch (Exception ex)
			{
				FireErrorLog("AuthenticateIsix => " + ex.Message);
			}
			return userData;
		}
		/// <summary>
		/// Before a successful LaunchCalreVelRad, the thrown exception is logged and the method
		/// returns null.
		/// </summary>
		private UserDataContext AuthenticateCalreVel()
		{
			UserDataContext userData = null;
			try
			{
				if (this.CalreVelLoginContext == null)
				{
					throw new NullReferenceException("Invalid CalreVel login context. Please login to CalreVel");
				}
				userData = new UserDataContext
				{
					IsConnected = CalreVelLoginContext.Connected,
					Name = CalreVelLoginContext.UserName,
					Port = CalreVelLoginContext.Port.ToString(),
					Duz = CalreVelLoginContext.UserDUZ,
					Division = CalreVelLoginContext.Division,
					Server = CalreVelLoginContext.Server
				};
			}
			catch (Exception ex)
			{
				FireErrorLog("AuthenticateCalreVel => " + ex.Message);
			}
			return userData;
		}
		/// <summary>
		/// Runs the call on a task and blocks on Wait, so the caller still waits for the reply. The
		/// lambda fills rpcResponse by reference. An exception inside the task reaches the catch
		/// wrapped in an AggregateException, and the method returns an empty string.
		/// </summary>
		private string GetCalreVelBrokerResponse(RPCBrokerContext rpcContext)
		{
			try
			{
				if (rpcContext == null)
				{
					throw new NullReferenceException("RPCBrokerContext is invalid. Please provide the valid RPCBrokerContext");
				}
				// Example: the first call logs counter 1 and sets prevResponseId to 1. Its
				// completion raises the counter to 2, so the next start compares 2 with 1 and logs
				// no banner.
				if (_Logger.IsTraceEnabled)
				{
					_Logger.Trace(string.Format("Counter: {0}, Method: {1} => started", responseCounter, rpcContext.MethodName));
					if (prevResponseId == responseCounter)
					{
						_Logger.Trace("******************************************************");
						_Logger.Trace("Previous rpc response is not received yet from server.");
						_Logger.Trace("******************************************************");
					}
					prevResponseId = responseCounter;
				}

				var rpcResponse = string.Empty;

				Task.Factory.StartNew(() =>
				{
					var brokerRpcContext = new CalreVel.Broker.Common.Context.CalreVelBrokerReqContext
					{
						MethodName = rpcContext.MethodName,
						Params = GetCalreVelBrokerRequestParams(rpcContext)
					};
					// Null parameters mean they could not be built, so the RPC is not sent.
					if (brokerRpcContext.Params != null)
						VRadViewerService.GetResponse(brokerRpcContext, ref rpcResponse);
					if (_Logger.IsTraceEnabled)
					{
						_Logger.Trace(string.Format("Counter: {0}, Method: {1} => completed", responseCounter, rpcContext.MethodName));
						responseCounter++;
					}
				}).Wait();

				return rpcResponse;

			}
			catch (Exception ex)
			{
				FireErrorLog("GetCalreVelBrokerResponse => " + ex.Message);
			}
			return string.Empty;
		}
		private string GetDelphiUtilsCryptoText(string text, bool isEncrypt)
		{
			try
			{
				if (string.IsNullOrEmpty(text)) throw new NullReferenceException("GetDelphiUtilsCryptoText => input is empty");

				var output = string.Empty;
				VRadViewerService.GetCryptoText(text, isEncrypt, ref output);
				return output;
			}
			catch (Exception ex)
			{
				FireErrorLog("GetCalreVelBrokerResponse => " + ex.Message);
			}
			return string.Empty;
		}
		/// <summary>
		/// Forwards at most one Type 0 entry and one Type 1 entry, in that order, and drops other
		/// types. A null Params on the caller's context is replaced with an empty array, giving an
		/// empty result, so the call is still sent. Two entries of the same type make
		/// SingleOrDefault throw, which is logged and returns null, and the caller then skips the
		/// call.
		/// </summary>
		private CalreVel.Broker.Common.Context.CalreVelBrokerReqParamContext[] GetCalreVelBrokerRequestParams(RPCBrokerContext rpcContext)
        {
            try
            {
                if (rpcContext == null)
                    throw new NullReferenceException("RPCBrokerContext is invalid. Please provide the valid RPCBrokerContext");

                if (rpcContext.Params == null)
                    rpcContext.Params = new List<RPCBrokerParamContext>().ToArray();

                var brokerParams = new List<CalreVel.Broker.Common.Context.CalreVelBrokerReqParamContext>();

                if (rpcContext.Params.ToList().Exists(item => item.Type == 0))
                {
                    brokerParams.Add(new CalreVel.Broker.Common.Context.CalreVelBrokerReqParamContext
                    {
                        Type = 0,
                        Values = rpcContext.Params.
                                    ToList().
                                    SingleOrDefault(item => item.Type == 0).
                                    Values
                    });
                }

                if (rpcContext.Params.ToList().Exists(item => item.Type == 1))
                {
                    brokerParams.Add(new CalreVel.Broker.Common.Context.CalreVelBrokerReqParamContext
                    {
                        Type = 1,
                        Values = rpcContext.Params.
                                    ToList().
                                    SingleOrDefault(item => item.Type == 1).
                                    Values
                    });
                }

                return brokerParams.ToArray();
            }
            catch (Exception ex)
            {
                FireErrorLog("GetCalreVelBrokerRequestParams => " + ex.Message);
            }
            return null;
        }
        #endregion
    }
}
