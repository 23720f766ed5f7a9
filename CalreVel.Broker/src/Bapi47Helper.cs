using System;

namespace CalreVel.Broker
{
    /// <summary>
    /// The broker over version 47 of the native broker DLL.
    /// </summary>
    public class Bapi47Helper : BapiHelper
    {
        public Bapi47Helper(Action<string, int> serverDelegate) : base("bapi47.dll", serverDelegate)
        {
        }
    }
}
