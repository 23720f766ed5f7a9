/*
 * Carries login credentials and server location. LaunchCustomRadLogin fills it one field at a time
 * from credential events, and LaunchCalreVelRad fills it from the broker login result.
 */
using NLog;
using System.Runtime.InteropServices;

namespace Rad.RPCBroker
{
    [ComVisible(true)]
    [Guid("7D558752-1B6F-4D77-AFFA-F7EB602E5F3D")]
    [ComDefaultInterface(typeof(ILoginContext))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class LoginContext : ILoginContext
    {
        public string AccessCode { get; set; }
        public string VerifyCode { get; set; }
        public string HostName { get; set; }
        /// <summary>
        /// Stays 0 until a port is received.
        /// </summary>
        public int PortNumber { get; set; }
        public string SiteNumber { get; set; }
        public string Division { get; set; }
    }
}
