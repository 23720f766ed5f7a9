namespace Rad.RPCBroker.Common
{
    /// <remarks>
    /// Callback contract of IViewerService; the service calls nothing back, so it has no operations.
    /// </remarks>
    public interface IViewerServiceCallback
    {
    }
}
