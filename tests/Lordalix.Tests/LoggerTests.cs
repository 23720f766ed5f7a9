using System;
using System.IO;
using Lordalix.Logging;
using Microsoft.Win32;
using Tests.Common;
using Xunit;

namespace Lordalix.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void SensorLogGoesToProbeTempPathOnlyWhenTheKeyIsSet()
        {
            string store = Run.TempDir();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", store);
            string temp = Run.TempDir();
            string sensors = Path.Combine(temp, "Logs\\sensors");
            Directory.CreateDirectory(sensors);
            string logFile = Path.Combine(sensors, "Result of Sensor 42.log");

            Logger quiet = new Logger("42", true);
            quiet.Error("not written");
            Assert.False(File.Exists(logFile));

            Registry.LocalMachine.CreateSubKey("SOFTWARE\\Wow6432Node\\Lordalix\\PRTG Network Monitor\\Probe").SetValue("Temppath", temp);
            Logger log = new Logger("42", true);
            log.Debug("debug line");
            log.Error("error line");

            string text = File.ReadAllText(logFile);
            Assert.Contains("[DEBUG] - debug line", text);
            Assert.Contains("[ERROR] - error line", text);
        }
    }
}
