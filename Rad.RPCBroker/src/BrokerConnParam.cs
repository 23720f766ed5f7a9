/*
 * Holds the server, port, security token and keep-alive settings that LaunchCalreVelRad copies
 * into the broker connection parameter before it logs in.
 */
using NLog;
using System.Runtime.InteropServices;

namespace Rad.RPCBroker
{
    [ComVisible(true)]
    [Guid("73614D12-38ED-46D6-B2E2-0088D57C68E0")]
    [ComDefaultInterface(typeof(IBrokerConnParam))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class BrokerConnParam : IBrokerConnParam
    {
        public string Server { get; set; }
        public int PortNumber { get; set; }
        public string SecurityToken { get; set; }
        public string BrokerKeepAliveRPCName { get; set; }
        /// <summary>
        /// Kept as text and copied to the broker unchanged.
        /// </summary>
        public string BrokerKeepAliveInterval { get; set; }
    }
}
