/*
 * Checks that a Logger for sensor 42 writes "Result of Sensor 42.log" into the probe temp folder
 * only when the temp path key is set at the time the logger is constructed.
 */
using System.IO;
using Lordalix.Logging;
using Tests.Common;
using Xunit;

namespace Lordalix.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void SensorLogGoesToProbeTempPathOnlyWhenTheKeyIsSet()
        {
            // Creates the folder without setting the key, so the first logger has nowhere to
            // write.
            string sensors = Probe.LogFolder(setTemppath: false);
            string logFile = Path.Combine(sensors, "Result of Sensor 42.log");

            Logger quiet = new Logger("42", true);
            quiet.Error("not written");
            // Even an Error line is dropped while the key is unset.
            Assert.False(File.Exists(logFile));

            Probe.SetTemppath(sensors);
            Logger log = new Logger("42", true);
            log.Debug("debug line");
            log.Error("error line");

            string text = File.ReadAllText(logFile);
            Assert.Contains("[DEBUG] - debug line", text);
            Assert.Contains("[ERROR] - error line", text);
        }
    }
}
