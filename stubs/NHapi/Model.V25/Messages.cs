// Replacement of NHapi's HL7 v2.5 message structures (NHapi is not served): the segments of each
// structure in the order of the HL7 v2.5 standard (groups flattened).
using NHapi.Base.Model;

namespace NHapi.Model.V25.Message
{
    /// <summary>ADT^A01 (admit/visit notification).</summary>
    public class ADT_A01 : AbstractMessage
    {
        public ADT_A01() : base("2.5", "MSH", "SFT", "EVN", "PID", "PD1", "ROL", "NK1", "PV1", "PV2", "DB1", "OBX",
            "AL1", "DG1", "DRG", "PR1", "GT1", "IN1", "IN2", "IN3", "ACC", "UB1", "UB2", "PDA")
        {
        }
    }

    /// <summary>ACK (general acknowledgment).</summary>
    public class ACK : AbstractMessage
    {
        public ACK() : base("2.5", "MSH", "SFT", "MSA", "ERR")
        {
        }
    }
}
