/*
 * Hosts a given ICalreVelViewerService object on a named pipe for the current Windows session and
 * passes the host's Closed and Faulted events on to its own subscribers. Start builds the address,
 * sets up one shared instance that may run calls concurrently, adds the pipe endpoint and opens
 * the host.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
namespace CalreVel.Broker.Common.Network
{
    public class CalreVelViewerServiceHost
    {
        /// <summary>
        /// This single object serves every client session, because it is handed to ServiceHost as
        /// the instance.
        /// </summary>
        private ICalreVelViewerService _ViewerService;
        private string _Uri;
        private ServiceHost _ServiceHost;
        public event EventHandler Closed;
        public event EventHandler Faulted;
        public CalreVelViewerServiceHost(ICalreVelViewerService viewerService, string uri)
        {
            _ViewerService = viewerService;
            _Uri = uri;
        }

        public void Start()
        {
            // A second Start on the same host does nothing once it has opened.
            if (_ServiceHost != null)
            {
                return;
            }
            try
            {
                if (string.IsNullOrEmpty(_Uri))
                {
                    // Uses the same template as the config default, so a client that keeps the
                    // defaults finds this host.
                    _Uri = "net.pipe://localhost/CalreVelBrokerService/{id}";
                }
                int sessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId;
                _Uri = _Uri.Replace("{id}", sessionId.ToString());
                _ServiceHost = new ServiceHost(_ViewerService, new Uri(_Uri));
                ServiceBehaviorAttribute behavior = _ServiceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                // Hosting a ready-made instance requires single-instance mode. Multiple lets calls
                // from different clients run at once, so the service object must cope with
                // parallel calls.
                behavior.InstanceContextMode = InstanceContextMode.Single;
                behavior.ConcurrencyMode = ConcurrencyMode.Multiple;
                // Only the send and receive timeouts are lifted here; message size limits stay at
                // the binding's defaults.
                Binding pipeBinding = new NetNamedPipeBinding
                {
                    SendTimeout = TimeSpan.MaxValue,
                    ReceiveTimeout = TimeSpan.MaxValue,
                };
                // An empty relative address places the endpoint at the base address itself.
                _ServiceHost.AddServiceEndpoint(typeof(ICalreVelViewerService),
                                           pipeBinding,
                                           "");
                _ServiceHost.Closed += _ServiceHost_Closed;
                _ServiceHost.Faulted += _ServiceHost_Faulted;
                
                _ServiceHost.Open();
                
            }
            catch (Exception)
            {
                // If opening fails, the host is aborted and dropped, so a later Start tries again, and
                // the error is rethrown to the caller.
                if (_ServiceHost != null)
                {
                    _ServiceHost.Abort();
                    _ServiceHost = null;
                }
                throw;
            }
        }

        private void _ServiceHost_Closed(object sender, EventArgs e)
        {
            if(Closed != null)
            {
                Closed(sender, e);
            }
        }

        private void _ServiceHost_Faulted(object sender, EventArgs e)
        {
            if (Faulted != null)
            {
                Faulted(sender, e);
            }
        }

        /// <summary>
        /// Closing raises the host's Closed event, which reaches Closed subscribers through the
        /// handler above.
        /// </summary>
        public void Close()
        {
            if (_ServiceHost != null)
            {
                _ServiceHost.Close();
            }
           
        }
    }

}
