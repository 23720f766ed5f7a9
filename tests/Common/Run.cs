using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Tests.Common
{
    /// <summary>
    /// Starts a program as its users do, as a process with arguments, and gives its output.
    /// </summary>
    public static class Run
    {
        public static string Dir => AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>Runs exe of the test folder under Mono, as Program does.</summary>
        public static string Mono(string exe, string args, string workDir = null, params (string, string)[] env)
        {
            return Mono(exe, args, out _, null, workDir, env);
        }

        /// <summary>Runs exe of the test folder under Mono, as Program does.</summary>
        public static string Mono(string exe, string args, out int exitCode, string input = null, string workDir = null, params (string, string)[] env)
        {
            return Program("mono", "\"" + Path.Combine(Dir, exe) + "\" " + args, out exitCode, input, workDir, env);
        }

        /// <summary>
        /// Runs the program in workDir (default: the test folder) with the environment variables
        /// env set (one with a null value is left as it is) and input, when not null, as its
        /// standard input; gives its exit code and its standard output followed by its standard
        /// error. Kills it and throws TimeoutException when it has not ended within 120 s.
        /// </summary>
        public static string Program(string fileName, string args, out int exitCode, string input = null, string workDir = null, params (string, string)[] env)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, args)
            {
                UseShellExecute = false,
                RedirectStandardInput = input != null,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workDir ?? Dir
            };
            foreach ((string name, string value) in env)
            {
                if (value != null)
                    info.EnvironmentVariables[name] = value;
            }
            using (Process process = Process.Start(info))
            {
                Task<string> stdout = process.StandardOutput.ReadToEndAsync();
                Task<string> stderr = process.StandardError.ReadToEndAsync();
                if (input != null)
                {
                    process.StandardInput.Write(input);
                    process.StandardInput.Close();
                }
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException(fileName + " " + args);
                }
                exitCode = process.ExitCode;
                return stdout.Result + stderr.Result;
            }
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A loopback port that nothing listens on (just now).</summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
