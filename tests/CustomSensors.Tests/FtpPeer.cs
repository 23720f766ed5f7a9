using System;
using System.Diagnostics;
using System.IO;
using Tests.Common;

namespace CustomSensors.Tests
{
    /// <summary>
    /// Debian's pyftpdlib (ftpserver.py) on 127.0.0.1 at a free port, sharing a new temp folder to
    /// the user "user" with the password "pass"; Dispose stops it.
    /// </summary>
    public sealed class FtpPeer : IDisposable
    {
        private readonly Process process;

        public string Root { get; } = Run.TempDir();

        public int Port { get; }

        public FtpPeer()
        {
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3", "\"" + Path.Combine(Run.Dir, "ftpserver.py") + "\" \"" + Root + "\" user pass")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            string line = process.StandardOutput.ReadLine();
            if (line == null)
                throw new InvalidOperationException(process.StandardError.ReadToEnd());
            // Drained from here on, so that the server does not stop on a full pipe.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            Port = int.Parse(line);
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
