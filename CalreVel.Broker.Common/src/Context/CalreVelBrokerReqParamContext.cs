/*
 * One parameter of a broker request: an integer Type and its string values.
 */
using System;
using System.Runtime.Serialization;

namespace CalreVel.Broker.Common.Context
{
    [DataContract]
    public class CalreVelBrokerReqParamContext
    {
        [DataMember]
        public int Type { get; set; }
        [DataMember]
        public string[] Values { get; set; }
    }
}
