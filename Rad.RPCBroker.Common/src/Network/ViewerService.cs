/*
 * WCF plumbing for the viewer contract over named pipes. ViewerService forwards each call to a
 * wrapped IViewerService. ViewerServiceHost publishes one such instance at a pipe address, and
 * ViewerServiceClient opens a duplex channel to that address and forwards Connect and Shutdown
 * across it.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Rad.RPCBroker.Common;
using System.ServiceModel.Description;

namespace Rad.RPCBroker.Common.Network
{
	/// <remarks>
	/// Service instance class
	/// </remarks>
	[ServiceBehavior(IncludeExceptionDetailInFaults=true)]
	public class ViewerService : IViewerService
	{
        private IViewerService _ViewerServiceDelegate = null;

        public ViewerService(IViewerService viewerServiceDelegate)
        {
            _ViewerServiceDelegate = viewerServiceDelegate;
        }

        public void Connect()
        {
            _ViewerServiceDelegate.Connect();
        }

        public void Shutdown()
        {
            _ViewerServiceDelegate.Shutdown();
        }
    }
    /// <remarks>
	/// Service callback class
	/// </remarks>
	public class ViewerServiceClientCallback : IViewerServiceCallback
	{
        public ViewerServiceClientCallback()
        {
        }
    }
    /// <remarks>
    /// Client factory class
    /// </remarks>
    public class ViewerServiceClient : DuplexClientBase<IViewerService>
	{
        /// <summary>
        /// A single callback instance is shared by every client created in the process.
        /// </summary>
        static private ViewerServiceClientCallback clientCallback = new ViewerServiceClientCallback();

        public ViewerServiceClient(string uri): base(new InstanceContext(clientCallback), CreateEndPoint(uri))
        {
        }

        /// <summary>
        /// Builds the endpoint from the contract, a NetNamedPipeBinding with default settings, and
        /// the given address, so no client configuration file is needed.
        /// </summary>
        private static ServiceEndpoint CreateEndPoint( string uri )
        {
            return new ServiceEndpoint
            (
                ContractDescription.GetContract(typeof(IViewerService)),
                new NetNamedPipeBinding(),
                new EndpointAddress( uri )
            );
        }

        public void Connect()
        {
            Channel.Connect();
        }

        public void Shutdown()
        {
            Channel.Shutdown();
        }
    }
    public class ViewerServiceHost
    {
        private IViewerService _ViewerService = null;

        private string _Uri;
        ServiceHost _ServiceHost = null;

        public ViewerServiceHost( IViewerService viewerService, string uri )
        {
            _ViewerService = viewerService;
            _Uri = uri;
        }

        public void Start()
        {
            // Once a host has been created, further Start calls return without doing anything.
            if( _ServiceHost != null )
            {
                return;
            }

            try
            {
                //uri must be this string format "net.pipe://localhost/RPCBrokerService"
                if ( string.IsNullOrEmpty( _Uri ) )
                {
                    _Uri = "net.pipe://localhost/RPCBrokerService";
                }

                // instance _ViewerService and host it 
                _ServiceHost = new ServiceHost(_ViewerService, new Uri(_Uri));

                // add bahavor configration 
                ServiceBehaviorAttribute serviceBehavior = _ServiceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                // Single instance mode is required because the host was given an existing object
                // rather than a type. Reentrant lets the service accept calls while one of its
                // operations is calling out.
                serviceBehavior.InstanceContextMode = InstanceContextMode.Single;
                serviceBehavior.ConcurrencyMode = ConcurrencyMode.Reentrant;

                Binding duplexBinding = new NetNamedPipeBinding();
				//set time for SendTimeout and ReceiveTimeout to 1 hour.
				duplexBinding.SendTimeout = new TimeSpan(1, 0, 0);
				duplexBinding.ReceiveTimeout = new TimeSpan(1, 0, 0);

                _ServiceHost.AddServiceEndpoint(typeof(IViewerService), duplexBinding, "");

                // accept incoming client requests - start the service
                _ServiceHost.Open();

            }
            catch (Exception)
            {    
                //abort service due to a failure of a communication state.
                if (_ServiceHost != null)
                {
                    // Aborting rather than closing tears the host down without waiting on a
                    // faulted communication state; the exception is then rethrown to the caller.
                    _ServiceHost.Abort();
                }
                throw;
            }
        }

        public void Close()
        {
            //stopping the server and releasing resources
            if (_ServiceHost != null)
            {
                _ServiceHost.Close();
            }
        }

        /// <summary>
        /// Performs no action; stopping the host is done through Close.
        /// </summary>
        public void Shutdown()
        {
        }
    }
}
