/*
 * Holds one typed group of values. Type 0 sends its first value as a literal, and Type 1 sends all
 * its values as a list.
 */
using NLog;
using System.Runtime.InteropServices;

namespace Rad.RPCBroker
{
    [ComVisible(true)]
    [Guid("472C3693-5BD8-4548-B5EA-06E64E29048A")]
    [ComDefaultInterface(typeof(IRPCBrokerParamContext))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class RPCBrokerParamContext : IRPCBrokerParamContext
    {
        public int Type { get; set; }
        public string[] Values { get; set; }
    }
}
