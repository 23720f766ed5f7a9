/*
 * WCF duplex contract with two operations, Connect and Shutdown, whose callbacks go through
 * IViewerServiceCallback.
 */
using System.ServiceModel;

namespace Rad.RPCBroker.Common
{
    /// <remarks>
    /// Service contract
    /// </remarks>
	[ServiceContract(CallbackContract=typeof(IViewerServiceCallback))]
	public interface IViewerService
    {
        [OperationContract]
        void Connect();

		[OperationContract]
        void Shutdown();
    }
}
