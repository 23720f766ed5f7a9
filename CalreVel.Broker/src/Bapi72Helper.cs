using System;

namespace CalreVel.Broker
{
    /// <summary>
    /// The broker over version 72 of the native broker DLL.
    /// </summary>
    public class Bapi72Helper : BapiHelper
    {
        public Bapi72Helper(Action<string, int> serverDelegate) : base("bapi72.dll", serverDelegate)
        {
        }
    }
}
