using System;
using System.IO;
using Microsoft.Win32;

namespace Tests.Common
{
    /// <summary>
    /// The PRTG probe's sensor log folder, which the sensors find through the probe's Temppath
    /// value in the registry (here Mono's, in a new store).
    /// </summary>
    public static class Probe
    {
        private const string Logs = "Logs\\sensors";

        /// <summary>
        /// Gives Mono's registry a new store for this process and the programs it starts
        /// (MONO_REGISTRY_PATH), creates the log folder in a new temp folder and, unless
        /// setTemppath is false, names that temp folder as the probe's Temppath; gives the log folder.
        /// </summary>
        public static string LogFolder(bool setTemppath = true)
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Run.TempDir());
            string folder = Path.Combine(Run.TempDir(), Logs);
            Directory.CreateDirectory(folder);
            if (setTemppath)
                SetTemppath(folder);
            return folder;
        }

        /// <summary>Names the temp folder of the log folder as the probe's Temppath.</summary>
        public static void SetTemppath(string logFolder)
        {
            using (RegistryKey probe = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Wow6432Node\\Lordalix\\PRTG Network Monitor\\Probe"))
            {
                probe.SetValue("Temppath", logFolder.Substring(0, logFolder.Length - Logs.Length - 1));
                probe.Flush();
            }
        }
    }
}
