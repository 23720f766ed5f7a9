/*
 * User data returned by Authenticate, filled either from the parsed passthrough reply or from the
 * stored broker login context. Port is kept as text.
 */
using NLog;
using System.Runtime.InteropServices;

namespace Rad.RPCBroker
{
    [ComVisible(true)]
    [Guid("3090F2B6-E092-4791-BD4B-AA1B4DDB9917")]
    [ComDefaultInterface(typeof(IUserDataContext))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class UserDataContext : IUserDataContext
    {
        public string Name { get; set; }
        public string Duz { get; set; }
        public string Division { get; set; }
        public string Port { get; set; }
        public string Server { get; set; }
        public bool IsConnected { get; set; }
    }
}
