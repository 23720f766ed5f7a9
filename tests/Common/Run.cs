using System;
using System.Diagnostics;
using System.IO;

namespace Tests.Common
{
    /// <summary>
    /// Starts a program as its users do, as a process with arguments, and gives its output.
    /// </summary>
    public static class Run
    {
        public static string Dir => AppDomain.CurrentDomain.BaseDirectory;

        public static string Mono(string exe, string args, string workDir = null, params (string, string)[] env)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Dir, exe) + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workDir ?? Dir
            };
            foreach ((string name, string value) in env)
            {
                info.EnvironmentVariables[name] = value;
            }
            using (Process process = Process.Start(info))
            {
                string stderr = process.StandardError.ReadToEndAsync().Result;
                string stdout = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException(exe + " " + args);
                }
                return stdout + stderr;
            }
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
