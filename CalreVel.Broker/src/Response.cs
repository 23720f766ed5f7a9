using System;
using System.Collections.Generic;
using System.Linq;

namespace CalreVel.Broker
{
    /// <summary>
    /// Represents a response from CalreVel
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Used by Execute together with an object initializer that fills in RPCName and RawData.
        /// </summary>
        public Response() { }

        /// <summary>
        /// Initializes a new instance of the Response class.
        /// </summary>
        /// <param name="rawData">Raw result of the remote procedure call.</param>
        public Response(string rawData)
        {
            this.RawData = rawData;
        }

        /// <summary>
        /// Remote procedure name. For example, "XWB DIRECT RPC".
        /// </summary>
        public string RPCName { get; set; }

        /// <summary>
        /// Gets a raw string, as returned by the invocation of an remote procedure.
        /// All the parent and other properties are supposed to use this as a source, and convert / cast it as needed.
        /// </summary>
        public string RawData { get; set; }

        /// <summary>
        /// Because empty fields are kept, a trailing delimiter adds a final empty token:
        /// "a\r\nb\r\n" split on "\r\n" gives three tokens, the last one empty. A null RawData
        /// throws.
        /// </summary>
        public IEnumerable<ResponseToken> Split(string delimiter)
        {
            return new ResponseToken(this.RawData).Split(delimiter);
        }
    }//end class

}// end namespace
