/*
 * Names one broker method and its parameter list, sent over the pipe by GetResponse.
 */
using System.Runtime.Serialization;

namespace CalreVel.Broker.Common.Context
{
    [DataContract]
    public class CalreVelBrokerReqContext
    {
        [DataMember]
        public string MethodName { get; set; }
        [DataMember]
        public CalreVelBrokerReqParamContext[] Params { get; set; }
    }
}
