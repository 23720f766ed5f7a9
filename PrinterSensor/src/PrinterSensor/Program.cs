/*
 * Entry point that runs QueueMonitor.Run on a single-threaded apartment.
 */
using System;

namespace PrinterSensor
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            QueueMonitor.Run();
        }
    }
}
