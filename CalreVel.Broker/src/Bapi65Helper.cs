using System;

namespace CalreVel.Broker
{
    /// <summary>
    /// The broker over version 65 of the native broker DLL.
    /// </summary>
    public class Bapi65Helper : BapiHelper
    {
        public Bapi65Helper(Action<string, int> serverDelegate) : base("bapi65.dll", serverDelegate)
        {
        }
    }
}
