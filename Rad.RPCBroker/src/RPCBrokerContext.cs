/*
 * Describes one RPC call from a COM client: the method name, its typed parameter groups and an
 * optional timeout.
 */
using NLog;
using System.Runtime.InteropServices;

namespace Rad.RPCBroker
{
    [ComVisible(true)]
    [Guid("93FE3081-454C-4E8E-BCCE-A6D5349537FF")]
    [ComDefaultInterface(typeof(IRPCBrokerContext))]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class RPCBrokerContext : IRPCBrokerContext
    {
        public string MethodName { get; set; }
        public RPCBrokerParamContext[] Params { get; set; }
        /// <summary>
        /// In milliseconds; VixClient applies it only when it is above 0.
        /// </summary>
        public int TimeOut { get; set; }
    }
}
