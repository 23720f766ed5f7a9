using System;
using System.IO;
using System.Reflection;
using NLog;
using NLog.Config;

namespace Rad.DotNetCtrls.Common
{
    /// <summary>
    /// Sets up NLog from a configuration file that lies beside this assembly, since a COM host's own
    /// folder is not where its controls live.
    /// </summary>
    public static class LogUtil
    {
        public static void Init(string configFile)
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), configFile);
            if (File.Exists(path))
            {
                LogManager.Configuration = new XmlLoggingConfiguration(path);
            }
        }
    }
}
