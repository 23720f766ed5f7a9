/*
 * An IViewerService whose Connect does nothing and whose Shutdown always throws
 * NotSupportedException.
 */
using System;

namespace Rad.RPCBroker.Common.Client
{
    public class ViewerServiceWindowed : IViewerService
    {
        public void Connect()
        {
        }

        public void Shutdown()
        {
            throw new NotSupportedException();
        }
    }
}
