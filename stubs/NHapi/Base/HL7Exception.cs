// Replacement of NHapi's HL7Exception (NHapi is not served): the error of HL7 parsing, encoding
// and messaging.
using System;

namespace NHapi.Base
{
    public class HL7Exception : Exception
    {
        public HL7Exception(string message) : base(message)
        {
        }
    }
}
