using System;

namespace PingJitter.My
{
    /// <summary>
    /// The program's My.Application (the console application with its command-line arguments)
    /// and its start.
    /// </summary>
    internal static class MyProject
    {
        internal static ConsoleApp Application { get; } = new ConsoleApp();

        [STAThread]
        private static void Main()
        {
            ProgramMain.Run();
        }
    }
}
