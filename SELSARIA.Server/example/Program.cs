using System;
using System.Configuration;

namespace SELSARIA.Server.Example
{
    /// <summary>
    /// Reads the SELSARIA.Server section of App.config through its handler and prints the values.
    /// </summary>
    class Program
    {
        static void Main()
        {
            Console.WriteLine(ConfigurationManager.GetSection("SELSARIA.Server"));
        }
    }
}
