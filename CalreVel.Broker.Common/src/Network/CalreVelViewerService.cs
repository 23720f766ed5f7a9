/*
 * Forwards each contract call unchanged to the ICalreVelViewerService given at construction, so
 * the object hosted by CalreVelViewerServiceHost can wrap any implementation.
 * IncludeExceptionDetailInFaults sends the details of any exception that delegate throws back to
 * the client inside the fault.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using CalreVel.Broker.Common.Context;
using System.ServiceModel.Description;
namespace CalreVel.Broker.Common.Network
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class CalreVelViewerService : ICalreVelViewerService
    {
        private ICalreVelViewerService _ViewerServiceDelegate;

        public CalreVelViewerService(ICalreVelViewerService viewerServiceDelegate)
        {
            // The delegate is stored as given, and every call goes straight to it.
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

        public void Login(CalreVelBrokerConnectionParam connectionParam, ref CalreVelLoginContext loginContext)
        {
            _ViewerServiceDelegate.Login(connectionParam, ref loginContext);
        }

        public void GetResponse(CalreVelBrokerReqContext rpcRequest, ref string rpcResponse)
        {
            _ViewerServiceDelegate.GetResponse(rpcRequest, ref rpcResponse);
        }

        public void GetCryptoText(string text, bool isEncrypt, ref string output)
        {
            _ViewerServiceDelegate.GetCryptoText(text, isEncrypt, ref output);
        }
    }
}
