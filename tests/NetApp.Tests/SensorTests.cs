using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using NetAppFiler;
using Tests.Common;
using Xunit;

namespace NetApp.Tests
{
    /// <summary>The three NetApp sensors run as processes against the filer stand-in (filer.xml).</summary>
    public class SensorTests : IDisposable
    {
        /// <summary>
        /// These ids must match entries in filer.xml.
        /// </summary>
        private const string Volume = "5a1c9e3e-1111-4c2a-9b7e-00a0981b0001";
        private const string Disk = "5000CCA0:2B4D1E20:00000000:00000000:00000000:00000000:00000000:00000003";
        private const string BusyAggr = "7b2d0f4a-3333-4e1b-8c6d-00a0981b0101";
        private const string IdleAggr = "7b2d0f4a-3333-4e1b-8c6d-00a0981b0100";

        private readonly Filer filer = new Filer(Path.Combine(Run.Dir, "filer.xml"));
        /// <summary>
        /// Kept per test, so counters cached by one test never feed latency into another.
        /// </summary>
        private readonly string cache = Run.TempDir();

        public void Dispose() => filer.Dispose();

        private XElement Sensor(string exe, string args, int port = 0, string password = "netapp1")
        {
            // Port 0 selects this instance's filer. -sensorid=5 names the cache file "Cache of
            // Sensor 5.txt", and the cache path is quoted in case it contains spaces.
            string output = Run.Mono(exe, string.Format("-host=127.0.0.1 -port={0} -https=0 -user=admin -password={1} -sensorid=5 -cache=\"{2}\" {3}", port == 0 ? filer.Port : port, password, cache, args));
            return XElement.Parse(output);
        }

        /// <summary>
        /// Returns the value of the first result whose channel has this name, or null when no such
        /// channel exists.
        /// </summary>
        private static string Channel(XElement prtg, string name) => prtg.Elements("result").FirstOrDefault(r => (string)r.Element("channel") == name)?.Element("value")?.Value;

        [Fact]
        public void VolumeSensorReportsSpaceSavingsAndSnapshots()
        {
            XElement prtg = Sensor("NetAppVolumeSensor.exe", "-uuid=" + Volume);
            Assert.Equal("online", (string)prtg.Element("text"));
            Assert.Equal("68", Channel(prtg, "Size free %"));
            Assert.Equal("70", Channel(prtg, "Overwrite reserve free %"));
            // Compression and deduplication savings together, as "Total savings %" counts them.
            Assert.Equal("53687091200", Channel(prtg, "Total savings bytes"));
            Assert.Equal("75", Channel(prtg, "Files free %"));
            Assert.Equal("4", Channel(prtg, "Snapshots #"));
            Assert.Equal("25", Channel(prtg, "Busy snapshots %"));
            // Built from a long so the expected text matches however the number prints.
            Assert.Equal((10200547328L).ToString(), Channel(prtg, "Snapshot Total bytes"));
        }

        [Fact]
        public void DiskSensorGivesLatencyFromItsCacheFromTheSecondRun()
        {
            XElement first = Sensor("NetAppDiskSensor.exe", "-diskuuid=" + Disk);
            Assert.Equal("OK", (string)first.Element("text"));
            Assert.NotNull(Channel(first, "Data Read"));
            // The first run finds no cached counters to compare against, so no latency channel
            // appears.
            Assert.Null(Channel(first, "Ops latency"));

            XElement second = Sensor("NetAppDiskSensor.exe", "-diskuuid=" + Disk);
            // The stand-in adds 2097152 bytes read, and 345000 us over 115 transfers per call.
            Assert.Equal(2097152, long.Parse(Channel(second, "Data Read")) - long.Parse(Channel(first, "Data Read")));
            // 345000 us over 115 transfers is 3000 us per transfer, reported as 3 ms.
            Assert.Equal("3", Channel(second, "Ops latency"));
            Assert.Contains("total_transfers=", File.ReadAllText(Path.Combine(cache, "Cache of Sensor 5.txt")));
        }

        [Fact]
        public void DiskLatencyBelowOneMillisecondKeepsItsFraction()
        {
            // 57500 us over 115 transfers per call: 500 us per transfer.
            string data = Path.Combine(cache, "filer.xml");
            // The patched copy lives in the per-test cache folder, so the shared filer.xml is left
            // unchanged.
            File.WriteAllText(data, File.ReadAllText(Path.Combine(Run.Dir, "filer.xml")).Replace("step=\"345000\"", "step=\"57500\""));
            using (Filer subMs = new Filer(data))
            {
                // The first run only fills the cache.
                Sensor("NetAppDiskSensor.exe", "-diskuuid=" + Disk, subMs.Port);
                // 500 us per transfer is reported in milliseconds as 0.5, not rounded to 0.
                Assert.Equal("0.5", Channel(Sensor("NetAppDiskSensor.exe", "-diskuuid=" + Disk, subMs.Port), "Ops latency"));
            }
        }

        [Fact]
        public void AggrSensorReportsSpaceStateAndLatency()
        {
            XElement first = Sensor("NetAppAggrSensor.exe", "-aggruuid=" + BusyAggr);
            Assert.Equal("20", Channel(first, "Bytes Free %"));
            Assert.Equal("12", Channel(first, "Disks #"));
            Assert.Equal("0", Channel(first, "Aggregate State"));
            Assert.Null(Channel(first, "Latency"));
            // Latency appears only on the second run, once the cache holds the counters from the
            // first.
            Assert.Equal("2", Channel(Sensor("NetAppAggrSensor.exe", "-aggruuid=" + BusyAggr), "Latency"));
        }

        [Fact]
        public void AggrLatencyIsZeroWithoutNewTransfers()
        {
            // The first run primes the cache, and the idle aggregate adds no transfers before the
            // second run.
            Sensor("NetAppAggrSensor.exe", "-aggruuid=" + IdleAggr);
            XElement second = Sensor("NetAppAggrSensor.exe", "-aggruuid=" + IdleAggr);
            Assert.Equal("0", Channel(second, "Latency"));
            // aggr0_node1 is restricted.
            Assert.Equal("2", Channel(second, "Aggregate State"));
        }

        [Theory]
        [InlineData("NetAppVolumeSensor.exe", "-uuid=nope", "netapp1", "filer", "API Error : No volume with uuid nope")]
        [InlineData("NetAppDiskSensor.exe", "-diskuuid=nope", "netapp1", "filer", "API failed")]
        [InlineData("NetAppDiskSensor.exe", "-diskuuid=" + Disk, "wrong", "filer", "Authentication failed: check user and password of the NetApp account")]
        [InlineData("NetAppAggrSensor.exe", "-aggruuid=" + BusyAggr, "netapp1", "closed", "Protocol Error")]
        [InlineData("NetAppVolumeSensor.exe", "-uuid=" + Volume + " -timeout=1", "netapp1", "silent", "TimeoutNo reply from 127.0.0.1 to system-get-ontapi-version within 1 s")]
        public void ErrorDocumentPerFailure(string exe, string args, string password, string peer, string text)
        {
            // "closed": nothing listens on the port; "silent": connections are taken but never answered.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // "closed" takes a free port that nobody listens on, while "silent" uses the
            // listener's port, where connections are queued but never read.
            int port = peer == "closed" ? Run.FreePort() : ((IPEndPoint)silent.LocalEndpoint).Port;
            try
            {
                XElement prtg = Sensor(exe, args, peer == "filer" ? 0 : port, password);
                Assert.Equal("1", (string)prtg.Element("error"));
                Assert.Equal(text, (string)prtg.Element("text"));
            }
            finally
            {
                // Stopped even when an assertion fails, so the listener's port is released.
                silent.Stop();
            }
        }

        [Fact]
        public void DebugLogGoesToTheProbeTempPath()
        {
            string logs = Probe.LogFolder();

            // The log file takes its number from -debug=77, not from -sensorid=5.
            Sensor("NetAppVolumeSensor.exe", "-uuid=nope -debug=77");

            string log = File.ReadAllText(Path.Combine(logs, "Result of Sensor 77.log"));
            Assert.Contains("[DEBUG] - ONTAPI call volume-get-iter", log);
            // The unknown uuid makes sure an API error line is logged as well as the debug trace.
            Assert.Contains("[ERROR] - API Failed Exception: No volume with uuid nope", log);
        }
    }
}
