/*
 * Holds the broker server, port, security token and keep-alive settings that Login sends to the
 * helper.
 */
namespace CalreVel.Broker.Common.Context
{
    public class CalreVelBrokerConnectionParam
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public string SecurityToken { get; set; }
        public string BrokerKeepAliveRPCName { get; set; }
        public string BrokerKeepAliveInterval { get; set; }
    }
}
