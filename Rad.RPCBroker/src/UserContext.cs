/*
 * User name and password that VixClient turns into network credentials for its HTTP requests.
 */
using NLog;
using System.Runtime.InteropServices;

namespace Rad.RPCBroker
{
    [ComVisible(true)]
    [Guid("7228D843-6336-451C-B3C4-D70749BB0F42")]
    [ComDefaultInterface(typeof(IUserContext))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class UserContext : IUserContext
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
