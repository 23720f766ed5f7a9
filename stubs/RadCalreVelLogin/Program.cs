// Stand-in of the sign-on program Rad.CalreVel.Login.exe that 019's ViewerServiceExternal starts
// for 015's web path (UseBroker false). A real sign-on asks the user for the access and verify
// codes and the server; this one takes them as key=value pairs (access, verify, host, port, site,
// division) from its arguments, or else, as ViewerServiceExternal starts it without arguments,
// one a line from the file named by the environment variable RAD_LOGIN_FILE (default: login.txt
// beside this program). It prints the credential lines 015 reads ("Access:...", "Verify:...",
// "Host name:...", "Port number:...", "Site number:...", "Division:...") and exits.
// Usage: mono Rad.CalreVel.Login.exe access=AC verify=VC host=127.0.0.1 port=8090 site=500 division=500
using System;
using System.Collections.Generic;
using System.IO;

namespace Rad.CalreVel.Login
{
    internal static class Program
    {
        private static readonly string[,] Labels =
        {
            { "access", "Access" }, { "verify", "Verify" }, { "host", "Host name" },
            { "port", "Port number" }, { "site", "Site number" }, { "division", "Division" }
        };

        private static int Main(string[] args)
        {
            string[] lines = args;
            if (lines.Length == 0)
            {
                string file = Environment.GetEnvironmentVariable("RAD_LOGIN_FILE");
                if (string.IsNullOrEmpty(file))
                    file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "login.txt");
                if (!File.Exists(file))
                {
                    Console.Error.WriteLine("no sign-on input (arguments, RAD_LOGIN_FILE or login.txt)");
                    return 1;
                }
                lines = File.ReadAllLines(file);
            }

            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string line in lines)
            {
                int pos = line.IndexOf('=');
                if (pos > 0)
                    values[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim();
            }

            for (int i = 0; i < Labels.GetLength(0); i++)
            {
                string value;
                if (values.TryGetValue(Labels[i, 0], out value))
                    Console.WriteLine("{0}:{1}", Labels[i, 1], value);
            }
            return 0;
        }
    }
}
