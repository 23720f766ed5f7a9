/*
 * Keeps one broker server and port in a small INI-style file: a section header followed by Server=
 * and Port= lines. Get, Set and Clear all lock the one lazily created instance, so calls within a
 * process don't interleave, though other processes are not held off by this lock. Get gives empty
 * strings when the file or a key is missing.
 */
using System;
using System.IO;

namespace Rad.DotNetCtrls.Common
{
    /// <summary>
    /// The broker server and port last connected to, kept in an INI file in the user's temp folder so
    /// that the login helper (Set) and the broker object that relaunches it (Get, Clear) share it.
    /// </summary>
    public class BrokerIniFile
    {
        private const string SECTION = "[Broker]";
        private static readonly Lazy<BrokerIniFile> _lazyInstance = new Lazy<BrokerIniFile>(() => new BrokerIniFile());
        private readonly object _syncLock = new object();

        public static BrokerIniFile Instance => _lazyInstance.Value;

        public string FilePath { get; } = Path.Combine(Path.GetTempPath(), "CalreVelBroker.ini");

        public void Get(out string server, out string port)
        {
            server = string.Empty;
            port = string.Empty;
            lock (_syncLock)
            {
                if (!File.Exists(FilePath))
                    return;
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    // Lines without '=' are skipped, the section header among them. The split is
                    // at the first '=', so "Server = a=b" gives the value "a=b".
                    int pos = line.IndexOf('=');
                    if (pos < 0)
                        continue;
                    string key = line.Substring(0, pos).Trim();
                    string value = line.Substring(pos + 1).Trim();
                    // Keys match case-insensitively, and a repeated key keeps the last value read.
                    if (string.Equals(key, "Server", StringComparison.OrdinalIgnoreCase))
                        server = value;
                    else if (string.Equals(key, "Port", StringComparison.OrdinalIgnoreCase))
                        port = value;
                }
            }
        }

        public void Set(string server, string port)
        {
            lock (_syncLock)
            {
                // Set rewrites the whole file, dropping any other lines, and a null argument
                // writes an empty value.
                File.WriteAllLines(FilePath, new[] { SECTION, "Server=" + server, "Port=" + port });
            }
        }

        public void Clear()
        {
            lock (_syncLock)
            {
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
            }
        }
    }
}
