using System;

namespace CalreVel.Broker
{
    /// <summary>
    /// The broker over version 73 of the native broker DLL.
    /// </summary>
    public class Bapi73Helper : BapiHelper
    {
        public Bapi73Helper(Action<string, int> serverDelegate) : base("bapi73.dll", serverDelegate)
        {
        }
    }
}
