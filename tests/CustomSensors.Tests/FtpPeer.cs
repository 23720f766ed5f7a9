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
            Port = int.Parse(process.StandardOutput.ReadLine() ?? throw new InvalidOperationException(process.StandardError.ReadToEnd()));
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>
        /// Runs a program under Mono with the given standard input and gives its output and exit
        /// code.
        /// </summary>
        public static string Mono(string exe, string args, string input, out int exitCode)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Run.Dir, exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Run.Dir
            };
            using (Process program = Process.Start(info))
            {
                program.StandardInput.Write(input);
                program.StandardInput.Close();
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                exitCode = program.ExitCode;
                return output;
            }
        }
    }
}
