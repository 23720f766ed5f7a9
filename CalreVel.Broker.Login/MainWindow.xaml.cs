/*
 * Hosts a WPF window that doubles as an ICalreVelViewerService. At construction it builds the
 * bound view model and its commands, hooks the unhandled-exception handlers, and starts a
 * CalreVelViewerServiceHost at the address read from the "Uri" environment variable, so an outside
 * caller can log in, run RPCs, encrypt text and shut the window down. Each service method runs its
 * work through Application.Current.Dispatcher.Invoke, so the shared _client, _bapiVersion and view
 * model are touched from the UI thread whatever thread the call arrives on. Login creates or
 * replaces the Client for the selected version and keeps it in _client. GetResponse and the
 * keep-alive echo then reuse that connection, and Shutdown or a version change disconnects it.
 */
using Rad.DotNetCtrls.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using CalreVel.Broker.Common;
using CalreVel.Broker.Common.Context;
using CalreVel.Broker.Common.Network;
using CalreVel.Broker.Login.Util;
using CalreVel.Broker.Login.ViewModel;
using CalreVel.Broker.Login.View;
using GalaSoft.MvvmLight.Command;
using System.Linq;

namespace CalreVel.Broker.Login
{
    public partial class MainWindow : Window, ICalreVelViewerService
    {
        private static readonly NLog.Logger _Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Host for the service object that wraps this window. Its Closed event closes the window,
        /// which in turn ends the process through MainWindow_Closed.
        /// </summary>
        private CalreVelViewerServiceHost _ViewerServiceHost;
        private CalreVelViewerService _ViewerService;
        /// <summary>
        /// Broker client shared by Login, GetResponse, the keep-alive echo and Shutdown. It is null
        /// until the first Login and set back to null by OnUpdateBapiVersion.
        /// </summary>
        private Client _client;
        /// <summary>
        /// Instance wrapper over the native encrypt/decrypt exports, used only by GetCryptoText.
        /// </summary>
        private DelphiUtilsHelper _delphiUtilsHelper = new DelphiUtilsHelper();
        /// <summary>
        /// Used when the BapiVersion app setting is missing or empty. It is also the first and
        /// initially selected entry in the version list.
        /// </summary>
        private const string DEFAULT_BAPI_VERSION = "73";
        /// <summary>
        /// Read only when Login constructs a new Client, so a changed value takes effect at the
        /// next login that builds one.
        /// </summary>
        private string _bapiVersion = DEFAULT_BAPI_VERSION;
        public MainWindow()
        {
            InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            // Any setup failure is only logged, so the window still opens even if the model,
            // handlers or service host were not all set up.
            try
            {
                // The commands bound in XAML call straight into the private handlers below. The
                // list offers four versions and starts on the default.
                DataContext = new MainViewModel
                {
                    CloseCommand = new RelayCommand(OnClose),
                    LoginCommand = new RelayCommand(OnLogin),
                    ExecuteRpcCommand = new RelayCommand(OnRpcExecute),
                    UpdateBapiVersionCommand = new RelayCommand(OnUpdateBapiVersion),
                    Status = "Ready",
                    BapiDllVersionList = new List<string>{DEFAULT_BAPI_VERSION, "72","47", "65" },
                    SelectedBapiDllVersion = DEFAULT_BAPI_VERSION
                };
                // A non-empty BapiVersion setting overrides the default and is also selected in
                // the list. For example, "72" makes both _bapiVersion and SelectedBapiDllVersion
                // "72".
                string bapiVersion = ConfigurationManager.AppSettings["BapiVersion"];
                if (!string.IsNullOrEmpty(bapiVersion))
                {
                    _bapiVersion = bapiVersion;
                    (DataContext as MainViewModel).SelectedBapiDllVersion = _bapiVersion;
                }
                // Exceptions from the window's dispatcher, the app domain and the application are
                // each routed to LogException.
                Dispatcher.UnhandledException += Dispatcher_UnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
                // Attached to Application.Current.MainWindow, so it fires when the application's
                // main window closes.
                Application.Current.MainWindow.Closed += MainWindow_Closed;
                // Remote calls to the service land on the ICalreVelViewerService methods of this
                // window.
                _ViewerService = new CalreVelViewerService(this);
                _ViewerServiceHost = new CalreVelViewerServiceHost(_ViewerService, Environment.GetEnvironmentVariable("Uri"));
                _ViewerServiceHost.Closed += _ViewerServiceHost_Closed;
                _ViewerServiceHost.Faulted += _ViewerServiceHost_Faulted;
                // Closed and Faulted are attached before Start, so a close or fault during
                // start-up is still seen.
                _ViewerServiceHost.Start();
                // Written to standard output only after every earlier setup step has succeeded.
                Console.WriteLine("Ready");
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.Message);
            }
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Kill ends the process at once, and any error it raises is swallowed.
            try
            {
                // Make sure process ends
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {

            }
        }

        private void _ViewerServiceHost_Closed(object sender, EventArgs e)
        {
            try
            {
                // The host may raise Closed off the UI thread, so Close is marshalled onto the
                // dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Close();
                });
            }
            catch (Exception)
            {

            }
        }

        private void _ViewerServiceHost_Faulted(object sender, EventArgs e)
        {
            try
            {
                // A fault is only logged. The window stays open and the host is not restarted
                // here.
                _Logger.Info("MainWindow -  _ViewerServiceHost_faulted");
            }
            catch (Exception)
            {

            }
        }

        private void OnClose()
        {
            try
            {
                // Takes the same path as a remote shutdown request instead of closing the window
                // directly: disconnect, close the host, then stop the keep-alive sync.
                this.Shutdown();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs a local login with a default CalreVelBrokerConnectionParam and puts Connected or
        /// Failed in the status text. A null context from Login counts as Failed.
        /// </summary>
        private void OnLogin()
        {
            try
            {
                UpdateStatus("Displaying CalreVel login dialog....");
                CalreVelLoginContext loginContext = new CalreVelLoginContext();
                CalreVelBrokerConnectionParam connectionParam = new CalreVelBrokerConnectionParam();
                // Login calls Dispatcher.Invoke, which runs the work inline when called from the
                // UI thread, so this blocks until the login loop finishes.
                this.Login(connectionParam, ref loginContext);
                string status = "Failed";
                if (loginContext != null && loginContext.Connected)
                {
                    status = "Connected";
                }
                UpdateStatus(string.Format("Connection Status: {0}", status));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drops the current broker connection before switching versions, so the next Login has no
        /// client and builds a new one with the newly selected version.
        /// </summary>
        private void OnUpdateBapiVersion()
        {
            try
            {

                if (_client != null)
                {
                    _client.DisconnectAll(true);
                    _client = null;
                }
                _bapiVersion = (DataContext as MainViewModel).SelectedBapiDllVersion;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Test command that sends a fixed RPC over the logged-in connection and shows any
        /// non-empty raw reply in the status text.
        /// </summary>
        private void OnRpcExecute()
        {

            try
            {
                string rpcResponse = null;
                CalreVelBrokerReqContext rpcRequest = new CalreVelBrokerReqContext()
                {
                    MethodName = "WELDANIX USER2",
                    Params = new List<CalreVelBrokerReqParamContext>()
                        {
                            new CalreVelBrokerReqParamContext()
                            {
                                // GetResponse sends a Type 0 entry as a single literal built from
                                // Values[0] only, and a Type 1 entry as a list of all its Values.
                                Type = 0,
                                Values = new List<string>(){"1343x840,COLOR^1.0.0.0^ Windows 10 [Build Number=19043]"}.ToArray()
                            }
                        }.ToArray()
                };
                rpcRequest = null;
                string encryptedText = string.Empty;
                // Encrypts a fixed text through the native helper. An encryption failure leaves
                // encryptedText empty.
                this.GetCryptoText("WELDANIX VISTARAD WINDOWS", true,ref encryptedText);
                rpcRequest = new CalreVelBrokerReqContext()
                {
                    MethodName = "XWB CREATE CONTEXT",
                    Params = new List<CalreVelBrokerReqParamContext>()
                        {
                            new CalreVelBrokerReqParamContext()
                            {
                                Type = 0,
                                Values = new List<string>(){encryptedText}.ToArray()
                            }
                        }.ToArray()
                };
                rpcRequest = null;
                rpcRequest = new CalreVelBrokerReqContext()
                {
                    MethodName = "WELDANIX USER DATA",
                    Params = new List<CalreVelBrokerReqParamContext>()
                        {
                            new CalreVelBrokerReqParamContext()
                            {
                                Type = 0,
                                Values = new List<string>(){ "3^^63^" }.ToArray()
                            },
                            new CalreVelBrokerReqParamContext()
                            {
                                Type = 1,
                                Values = new List<string>(){ "WS_P1680x1050" }.ToArray()
                            }
                        }.ToArray()
                };
                rpcRequest = null;
                rpcRequest = new CalreVelBrokerReqContext()
                {
                    MethodName = "WELDANIX USER DATA",
                    Params = new List<CalreVelBrokerReqParamContext>()
                        {
                            new CalreVelBrokerReqParamContext()
                            {
                                Type = 0,
                                Values = new List<string>(){ "13^^63^" }.ToArray()
                            },
                            new CalreVelBrokerReqParamContext()
                            {
                                Type = 1,
                                Values = new List<string>(){ "4-up_4-up_TP", "9-up_4-up_TP", "CT_TP", "TEST1_IP", "Testing_TP", "jhctest_Screen-tp_ST", "test6_TP" }.ToArray()
                            }
                        }.ToArray()
                };
                // Only the final WELDANIX USER DATA request reaches the broker.
                this.GetResponse(rpcRequest,ref rpcResponse);
                // An empty reply, including one caused by a failure inside GetResponse, leaves the
                // status text unchanged.
                if (!string.IsNullOrEmpty(rpcResponse))
                {
                    UpdateStatus(rpcResponse);
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Every status message goes through the view model's Status property, so the bound text
        /// updates. If DataContext is not a MainViewModel, the call does nothing.
        /// </summary>
        private void UpdateStatus(string status)
        {
            try
            {
                // Update status linked to binding property in UI
                if (DataContext is MainViewModel)
                {
                    (DataContext as MainViewModel).Status = status;
                }
            }
            catch (Exception)
            {
            }
        }

        #region Event Handling
        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets this handler run for corrupted-state
        /// exceptions on .NET Framework, and it goes together with SecurityCritical there.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                this.LogException(e.Exception);
                // Setting Handled keeps the dispatcher running instead of letting the exception
                // end the application.
                e.Handled = true;
            }
            catch (System.Exception)
            {
            }
        }

        [HandleProcessCorruptedStateExceptions]
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // This event cannot be marked handled, so the process may still terminate after
                // logging. A non-Exception object arrives here as null, and LogException's own
                // catch swallows the error that follows.
                this.LogException(e.ExceptionObject as System.Exception);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Same handling as Dispatcher_UnhandledException, attached at the application level
        /// instead of the window's dispatcher.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                LogException(e.Exception);
                e.Handled = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Logs the message and the stack trace as separate entries and also puts both in the
        /// status text. Any error while doing so is swallowed.
        /// </summary>
        private void LogException(System.Exception ex)
        {
            try
            {
                _Logger.Error("UnhandledException => {0}", ex.Message);
                _Logger.Error("UnhandledException Trace => {0}", ex.StackTrace);
                UpdateStatus(string.Format("UnhandledException => {0}\\nUnhandledException Trace => {1}", ex.Message, ex.StackTrace));
            }
            catch (System.Exception)
            {
            }
        }
        #endregion

        #region ICalreVelViewerService Implementation
        /// <summary>
        /// Called when the remote side attaches. It only writes a log entry on the UI thread.
        /// </summary>
        public void Connect()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _Logger.Info("CalreVel.Broker.Login.Bridge is connected with CalreVel.Broker.Login (ICalreVelViewerService)");
            });
        }

        /// <summary>
        /// Returns as soon as the background task is queued. The disconnect, host close and
        /// keep-alive stop run on a task started from the UI thread, and a single catch covers
        /// them, so an exception skips every later step.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Shutdown()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // Disconnect all broker connections
                            if (_client != null && _client.Default != null)
                            {
                                _client.DisconnectAll(true);
                            }
                            // Shutdown viewer service
                            if (_ViewerServiceHost != null)
                            {
                                _ViewerServiceHost.Close();
                            }
                            _Logger.Info("CalreVel.Broker.Login.Bridge is disconnected with CalreVel.Broker.Login (ICalreVelViewerService)");
                            // Stops the keep-alive timer that a successful Login may have started.
                            CalreVel.Broker.Login.Util.BrokerConnectionSync.Instance.Stop();
                        }
                        catch (Exception)
                        {
                        }
                    });
                });
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Runs the whole login on the UI thread. It makes at most two Connect attempts: a second
        /// one only after an empty-broker failure, when the broker entry dialog reports
        /// IsAutoClose. loginContext is non-null only when Connect returned a connection.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void Login(CalreVelBrokerConnectionParam connectionParam, ref CalreVelLoginContext loginContext)
        {
            // Cleared first, so the caller sees null if the dispatcher work throws before result
            // is set.
            loginContext = null;
            CalreVelLoginContext result = null;
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Broker client
                if (_client == null)
                {
                    // An existing Client is reused. One is only created here when none exists, for
                    // example on the first login or after OnUpdateBapiVersion cleared it.
                    _client = new Client(_bapiVersion);
                }
                // Callback handed to Connect. It records the given server and port in
                // BrokerIniFile, with the port stored as text.
                Action<string, int> onSuccess = (server, port) =>
                {
                    BrokerIniFile.Instance.Set(server, port.ToString());
                };
                // The login monitor runs only for the duration of the loop. The finally below
                // stops it even when an exception escapes.
                CalreVel.Broker.Login.Util.BrokerLoginMonitor.Instance.Start();
                try
                {
                    int autoCloseCount = 0;
                    int port = 0;
                    string server = string.Empty;
                    string securityToken = string.Empty;
                    string brokerKeepAliveRPCName = string.Empty;
                    int brokerKeepAliveInterval = 0;
                    bool enableBrokerKeepAliveTimer = false;

                    // A null connectionParam leaves server, token and RPC name empty, the port at
                    // 0 and the keep-alive timer off, without the disabled-timer log entry.
                    if (connectionParam != null)
                    {
                        server = !string.IsNullOrEmpty(connectionParam.Server) ?
                                    connectionParam.Server : string.Empty;

                        securityToken = !string.IsNullOrEmpty(connectionParam.SecurityToken) ?
                                    connectionParam.SecurityToken : string.Empty;

                        port = connectionParam.Port;

                        brokerKeepAliveRPCName = !string.IsNullOrEmpty(connectionParam.BrokerKeepAliveRPCName) ?
                                                    connectionParam.BrokerKeepAliveRPCName : string.Empty;

                        // Needs a non-empty RPC name and an interval string that parses to a
                        // positive int. For example, "30" enables a 30 interval, while "0", "-5"
                        // or "abc" disable the timer.
                        if (!string.IsNullOrEmpty(brokerKeepAliveRPCName) &&
                            !string.IsNullOrEmpty(connectionParam.BrokerKeepAliveInterval) &&
                            int.TryParse(connectionParam.BrokerKeepAliveInterval, out brokerKeepAliveInterval) &&
                            brokerKeepAliveInterval > 0)
                        {
                            enableBrokerKeepAliveTimer = true;
                        }
                        else
                        {
                            _Logger.Info("Broker keep alive timer is disabled");
                        }
                    }

                    do
                    {
                        // A client that already has a default connection, whether from an earlier
                        // login or the first pass of this loop, is disconnected and replaced, so
                        // Connect starts fresh with the current _bapiVersion.
                        if (_client != null && _client.Default != null)
                        {
                            _client.DisconnectAll(true);
                            _client = null;
                            _client = new Client(_bapiVersion);
                        }
                        _Logger.Info(string.Format("Bapi version is: {0}", _bapiVersion));
                        // A non-null return only means a connection object exists. Whether it is
                        // logged in is read from _client.Default.Connected below.
                        if (_client.Connect(server, port, securityToken, onSuccess) != null)
                        {
                            // Copies the default connection's details, including the user
                            // identifiers, so they can be handed back to the caller.
                            result = new CalreVelLoginContext
                            {
                                Connected = _client.Default.Connected,
                                Division = _client.Default.Division,
                                Port = _client.Default.Port,
                                Server = _client.Default.Server,
                                SiteName = _client.Default.SiteName,
                                SiteNumber = _client.Default.SiteNumber,
                                UserDUZ = _client.Default.UserDUZ,
                                UserName = _client.Default.UserName,
                                UserSSN = _client.Default.UserSSN,
                            };

                            if (result.Connected)
                            {
                                _Logger.Info(string.Format("Login successfully to CalreVel\nServer: {0}\nPort: {1}", result.Server, result.Port));
                                if (enableBrokerKeepAliveTimer)
                                {
                                    Util.BrokerConnectionSync.Instance.Start(brokerKeepAliveInterval);
                                    // Each successful login replaces the echo handler on the shared
                                    // sync instance, so repeated logins send one echo per tick.
                                    Util.BrokerConnectionSync.Instance.BrokerKeepAliveEvent = () =>
                                    {
                                        // The echo goes through the dispatcher like every other
                                        // client use. An empty echo only logs a warning and does
                                        // not reconnect.
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            if (_client != null && _client.Default != null)
                                            {
                                                // The handler reads _client at tick time but the RPC
                                                // name captured from this login, so a later client
                                                // still echoes with this name.
                                                string echoText = _client.Default.Echo(brokerKeepAliveRPCName);
                                                if (string.IsNullOrEmpty(echoText))
                                                {
                                                    _Logger.Warn("Broker echo failed");
                                                }
                                            }
                                        });
                                    };
                                }
                                break;
                            }
                            else
                            {
                                // Not connected: the client's error text, if any, is logged and
                                // shown in a default-desktop message box. With no text the failure
                                // is silent, and the loop still ends.
                                string errorText = _client.Default.GetErrorMessage();
                                if (!string.IsNullOrEmpty(errorText))
                                {
                                    _Logger.Error(string.Format("Login failed: {0}", errorText));
                                    MessageBox.Show(string.Format("Failed to connect the server {0}, {1}.\n\n{2}",
                                    result.Server, result.Port, errorText),
                                     "CalreVel Sign-on",
                                     MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                                }
                                break;
                            }
                        }
                        else
                        {
                            // Connect returned null. Only the first empty-broker failure opens the
                            // entry dialog. A repeat empty-broker result (autoCloseCount already
                            // 1), or any other null result, ends the loop.
                            if (_client.IsEmptyBroker && autoCloseCount == 0)
                            {
                                _Logger.Info("CalreVel broker server entry is empty");
                                autoCloseCount++;
                                CalreVelBrokerEntryWindow calreVelBrokerEntryWindow = new CalreVelBrokerEntryWindow();
                                // Blocks until the dialog closes. Its view model's IsAutoClose
                                // decides whether Connect is tried again.
                                calreVelBrokerEntryWindow.ShowDialog();
                                if ((calreVelBrokerEntryWindow.DataContext as CalreVelBrokerEntryViewModel).IsAutoClose == false)
                                {
                                    break;
                                }
                            }
                            else
                                break;
                        }
                    } while (true);
                }
                catch (Exception ex)
                {
                    // The exception is logged and result keeps whatever it held, so a context
                    // built before the throw is still returned.
                    _Logger.Error("Login => " + ex.Message);
                }
                finally
                {
                    Util.BrokerLoginMonitor.Instance.Stop();
                }
            });
            // Dispatcher.Invoke has returned by this point, so result is final.
            loginContext = result;
        }

        /// <summary>
        /// Turns a CalreVelBrokerReqContext into a Request, executes it on the default broker
        /// connection on the UI thread and returns the raw reply. Any failure is logged and yields
        /// an empty string instead of an exception.
        /// </summary>
        public void GetResponse(CalreVelBrokerReqContext rpcRequest,ref string rpcResponse)
        {
            rpcResponse = string.Empty;
            string responseText = string.Empty;
            Application.Current.Dispatcher.Invoke(() =>
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                if (_Logger.IsTraceEnabled)
                {
                    _Logger.Info("Calculating the execution time of RPC: {0}", rpcRequest?.MethodName);
                }
                try
                {
                    if (rpcRequest == null)
                    {
                        throw new NullReferenceException("CalreVelBrokerReqContext is invalid. Please provide the valid CalreVelBrokerReqContext");
                    }
                    // Both checks throw into the catch below, so a missing request or connection
                    // shows up only in the log, and the caller gets an empty response.
                    if (_client.Default == null || !_client.Default.Connected)
                    {
                        throw new NullReferenceException("CalreVel Broker connection is invalid. Please login to CalreVel");
                    }
                    Request request = new Request()
                    {
                        MethodName = rpcRequest.MethodName
                    };
                    // At most one literal and one list are added, literal first whatever their
                    // order in Params. For example, [Type 1 list, Type 0 "x"] adds "x" and then
                    // the list. Other Type values are ignored, and two entries of the same type
                    // make SingleOrDefault throw into the catch.
                    if (rpcRequest.Params != null)
                    {
                        if (rpcRequest.Params.ToList().Exists(item => item.Type == 0))
                        {
                            request.AddParameter(rpcRequest.Params.ToList().SingleOrDefault(item => item.Type == 0).Values[0]);
                        }

                        if (rpcRequest.Params.ToList().Exists(item => item.Type == 1))
                        {
                            request.AddParameter(rpcRequest.Params.ToList().SingleOrDefault(item => item.Type == 1).Values.ToList());
                        }
                    }

                    Response response = _client.Default.Execute(request);
                    if (response != null)
                    {
                        // A null or empty RawData becomes an empty string, so the IndexOf check
                        // below never sees null.
                        responseText = string.IsNullOrEmpty(response.RawData) ? string.Empty : response.RawData;
                    }
                    // A reply containing this marker is still returned to the caller. It is only
                    // logged as an error, with the full text at Trace level.
                    if(responseText.IndexOf("0^0~Invalid transaction") > -1)
                    {
                        _Logger.Error("Invalid rpc response: {0}", rpcRequest.MethodName);
                        if (_Logger.IsTraceEnabled)
                        {
                                _Logger.Trace("MethodName: {0}", rpcRequest.MethodName);
                                _Logger.Trace("Response:");
                                _Logger.Trace(responseText);
                          }
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("GetResponse => " + ex.Message);
                }
                finally
                {
                    // Runs for failed calls too. For example, 1.5 s prints 00h:00m:01s:500ms.
                    // Whole days are not shown.
                    stopwatch.Stop();
                    if (_Logger.IsTraceEnabled)
                    {
                        // Format and display the time.
                        string elapsedTime = String.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms",
                            stopwatch.Elapsed.Hours,
                            stopwatch.Elapsed.Minutes,
                            stopwatch.Elapsed.Seconds,
                            stopwatch.Elapsed.Milliseconds);
                        _Logger.Trace("Time taken: {0}", elapsedTime);
                    }
                }
            });
            rpcResponse = responseText;
        }

        /// <summary>
        /// Encrypts or decrypts through the native helper on the UI thread. If the helper throws,
        /// the error is logged and output is set to an empty string.
        /// </summary>
        public void GetCryptoText(string text, bool isEncrypt, ref string output)
        {
            string cryptoText = string.Empty;
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    cryptoText = isEncrypt ? _delphiUtilsHelper.Encrypt(text) : _delphiUtilsHelper.Decrypt(text);
                }
                catch (System.Exception ex)
                {
                    _Logger.Error("GetCryptoText => " + ex.Message);
                    _Logger.Error("GetCryptoText => Trace" + ex.StackTrace);
                }
            });
            output = cryptoText;
        }
        #endregion
    }
}
