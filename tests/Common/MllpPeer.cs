using System;
using System.Diagnostics;
using System.IO;

namespace Tests.Common
{
    /// <summary>
    /// stubs/MllpResponder (MllpResponder.exe in the test folder) on a free loopback port. Stop
    /// ends it and gives what it printed: each message it received and the ACK it sent.
    /// Dispose stops it.
    /// </summary>
    public sealed class MllpPeer : IDisposable
    {
        private readonly Process process;
        private string received;

        public int Port { get; }

        public MllpPeer()
        {
            process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Run.Dir, "MllpResponder.exe") + "\" 0")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Port = int.Parse(process.StandardOutput.ReadLine().Split(':')[1]);
        }

        public string Stop()
        {
            if (received == null)
            {
                process.Kill();
                received = process.StandardOutput.ReadToEnd();
            }
            return received;
        }

        public void Dispose()
        {
            Stop();
            process.Dispose();
        }
    }
}
