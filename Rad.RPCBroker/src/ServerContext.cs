/*
 * Passthrough host, port and site number. VixClient builds its request address from them, and
 * AuthenticateIsix copies them into user data.
 */
using NLog;
using System.Runtime.InteropServices;

namespace Rad.RPCBroker
{
    [ComVisible(true)]
    [Guid("44C7FB53-187C-464C-93D4-379A346A3F56")]
    [ComDefaultInterface(typeof(IServerContext))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class ServerContext : IServerContext
    {
        public string HostName { get; set; }
        public int Port { get; set; }
        public string SiteNumber { get; set; }
    }
}
