/*
 * Wraps a string so a raw broker reply can be cut into tokens, and each token can be cut again
 * with another delimiter.
 */
using System.Collections.Generic;

namespace CalreVel.Broker
{
    public class ResponseToken
    {
        public ResponseToken(string value)
        {
            this.Value = value;
        }

        public string Value { get; set; }

        public IEnumerable<ResponseToken> Split(string delimiter)
        {
            List<ResponseToken> list = null;
            // StringSplitOptions.None keeps empty tokens: "a^^b" split on "^" gives "a", "" and
            // "b". A null Value throws here.
            var tokens = this.Value.Split(
                new string[] { delimiter }, 
                System.StringSplitOptions.None);

            if (tokens != null)
            {
                list = new List<ResponseToken>();
                foreach (var it in tokens)
                {
                    list.Add(new ResponseToken(it));
                }
            }

            return list;
        }
    }
}
