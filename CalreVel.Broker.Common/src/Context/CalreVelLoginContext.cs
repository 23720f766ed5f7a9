/*
 * Carries login results between the helper and its caller: server, port, division, site, user
 * details and a Connected flag. Login passes it by ref, so the helper's filled copy replaces the
 * caller's.
 */
using System.Runtime.Serialization;

namespace CalreVel.Broker.Common.Context
{
    [DataContract]
    public class CalreVelLoginContext
    {
        [DataMember]
        public string Server { get; set; }
        [DataMember]
        public int Port { get; set; }
        [DataMember]
        public string Division { get; set; }
        [DataMember]
        public string SiteNumber { get; set; }
        [DataMember]
        public string SiteName { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string UserSSN { get; set; }
        [DataMember]
        public bool Connected { get; set; }
        [DataMember]
        public string UserDUZ { get; set; }
    }
}
