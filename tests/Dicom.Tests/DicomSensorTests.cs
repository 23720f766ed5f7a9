/*
 * Runs each DICOM sensor program under mono against a peer (a store SCP, or a query or worklist
 * server loaded from dumps) and reads the PRTG XML it prints. Value pulls one channel's number out
 * of that output. The error tests send the programs to a closed port, to a listener that never
 * answers, or to a peer that refuses the association, and check the text of the error document.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Tests.Common;
using Xunit;

namespace Dicom.Tests
{
    public class DicomSensorTests
    {
        /// <summary>
        /// A study UID held by the "qr" data set; the series query keyed on it expects 2 series.
        /// </summary>
        private const string Study1 = "2.25.272098825029134138250390283773283766162.1";

        /// <summary>
        /// calledAE must be the AE title the peer answers to; FindErrorsGiveErrorDocuments passes
        /// "WRONG" to get a rejection.
        /// </summary>
        private static string Sensor(string exe, Peer peer, string calledAE, string args)
        {
            return Run.Mono(exe, "-host=127.0.0.1 -port=" + peer.Port + " -callingAE=PRTG -calledAE=" + calledAE + " " + args);
        }

        /// <summary>Runs the program against a port that takes the connection and never answers.</summary>
        private static string AgainstSilentPeer(string exe, string args)
        {
            // Once Start has run, the OS completes incoming connections even though none is ever
            // accepted, so the program connects and then waits for a reply that never comes; Stop
            // runs only after the program has exited.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                return Run.Mono(exe, "-host=127.0.0.1 -port=" + ((IPEndPoint)silent.LocalEndpoint).Port + " " + args);
            }
            finally
            {
                silent.Stop();
            }
        }

        private static double Value(string output, string channel)
        {
            // "<channel>Total</channel>\n<value>3</value>" yields 3; the channel name is escaped
            // so that brackets or dots in it match literally.
            Match match = Regex.Match(output, "<channel>" + Regex.Escape(channel) + "</channel>\\s*<value>([^<]*)</value>");
            Assert.True(match.Success, channel + " missing in " + output);
            // Invariant culture, so "1.25" parses the same under any locale.
            return double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        [Fact]
        public void J01_EchoesGiveMinAvgMax()
        {
            using (Peer scp = Peer.StoreScp())
            {
                string output = Sensor("DicomEchoSensor.exe", scp, "STORESCP", "-count=3 -delay=10");

                Assert.Contains("<text>OK</text>", output);
                double min = Value(output, "Echo Response Min"), avg = Value(output, "Echo Response Avg"), max = Value(output, "Echo Response Max");
                // With three echoes, each statistic must be positive, and min ≤ avg ≤ max must
                // hold.
                Assert.True(0 < min && min <= avg && avg <= max, output);
            }
        }

        [Fact]
        public void EchoErrorsGiveErrorDocuments()
        {
            // The assertion expects "Connection refused", so the test relies on nothing listening
            // on the port FreePort gives.
            int closed = Run.FreePort();
            Assert.Contains("<text>DicomNetwork error Connection to 127.0.0.1:" + closed + " failed: Connection refused</text>",
                Run.Mono("DicomEchoSensor.exe", "-host=127.0.0.1 -port=" + closed + " -callingAE=PRTG -calledAE=STORESCP"));
            Assert.Contains("<text>error Missing argument -host (Host)</text>", Run.Mono("DicomEchoSensor.exe", "-callingAE=PRTG -calledAE=STORESCP"));

            // The program gives up after 5000 ms on the silent listener and reports it as a
            // timeout document.
            Assert.Contains("<text>Timeout No answer from the peer within 5000 ms</text>", AgainstSilentPeer("DicomEchoSensor.exe", "-callingAE=PRTG -calledAE=STORESCP -count=1"));
        }

        /// <summary>
        /// Each proposed context yields one channel: 3 means rejected and 0 accepted. For "pacs",
        /// that is 13 channels, 7 with 3 and 6 with 0; "none" leaves only Verification, which is
        /// always accepted.
        /// </summary>
        [Theory]
        [InlineData("pacs", 13, 7)]
        [InlineData("mrt", 6, 3)]
        [InlineData("none", 1, 0)]
        public void J04_EachProposedContextGetsItsResult(string device, int contexts, int rejected)
        {
            using (Peer scp = Peer.StoreScp())
            {
                string output = Sensor("DicomContextSensor.exe", scp, "STORESCP", "-device=" + device);

                Assert.Contains("<text>OK</text>", output);
                Assert.Equal(contexts, Regex.Matches(output, "<channel>").Count);
                Assert.Equal(0, Value(output, "Verification SOP Class"));
                Assert.Equal(rejected, Regex.Matches(output, "<value>3</value>").Count);
                Assert.Equal(contexts - rejected, Regex.Matches(output, "<value>0</value>").Count);
            }
        }

        [Fact]
        public void RefusedAssociationGivesErrorDocument()
        {
            // The peer started with "--refuse" rejects every association, which the program
            // reports as a DicomNetwork error rather than a result.
            using (Peer scp = Peer.StoreScp("--refuse"))
            {
                Assert.Contains("<text>DicomNetwork error Association rejected (permanent, service user: no reason given)</text>",
                    Sensor("DicomContextSensor.exe", scp, "STORESCP", "-device=ct"));
            }
        }

        [Fact]
        public void J05_ExampleSendsEchoThroughClient()
        {
            // -debug=5 logs into the probe's sensor log folder named in the (Mono) registry.
            string logs = Probe.LogFolder();
            using (Peer scp = Peer.StoreScp())
            {
                string output = Run.Mono("DicomUtils.Example.exe", "-host=127.0.0.1 -port=" + scp.Port + " -SourceAET=PRTG -TargetAET=STORESCP -debug=5");

                Assert.Contains("<text>OK</text>", output);
                Assert.True(Value(output, "Echo Response Time") > 0, output);
            }
            // The log is read after the peer is disposed; its file name carries the 5 given as
            // -debug=5.
            string log = File.ReadAllText(Path.Combine(logs, "Result of Sensor 5.log"));
            Assert.Contains("[INFO] - C000: Association accepted, 1 of 1 presentation contexts accepted", log);
            Assert.Contains("[INFO] - C000: Received response to 1: Success [0x0000]", log);
        }

        [Fact]
        public void ExampleErrorsAreHandled()
        {
            int closed = Run.FreePort();
            Assert.Contains("<text>Error: Connection to 127.0.0.1:" + closed + " failed: Connection refused</text>",
                Run.Mono("DicomUtils.Example.exe", "-host=127.0.0.1 -port=" + closed + " -SourceAET=PRTG -TargetAET=STORESCP"));

            // The client's deadline is process start + timeout - 10 s: 2 s here, after which it aborts.
            Assert.Contains("<text>Request timed out</text>", AgainstSilentPeer("DicomUtils.Example.exe", "-SourceAET=PRTG -TargetAET=STORESCP -timeout=12"));

            // A brace in the error's text (here the host name) is logged as text.
            Assert.Contains("<text>Error: Connection to pacs{1:" + closed + " failed: ",
                Run.Mono("DicomUtils.Example.exe", "-host=pacs{1 -port=" + closed + " -SourceAET=PRTG -TargetAET=STORESCP"));
        }

        [Fact]
        public void J02_QueryTypesCountTheStore()
        {
            using (Peer qr = Peer.FromDumps("qr"))
            {
                // 2 patients; 3 studies (dcmqrscp does not match Modalities in Study); 2 CT series; 2 series in study 1.
                foreach ((string args, int total) in new[] { ("-type=PT", 2), ("-type=SU -modal=CT", 3), ("-type=SE -modal=CT", 2), ("-type=SE -key=" + Study1, 2), ("-type=XX -key=P002", 1) })
                {
                    string output = Sensor("DicomFindSensor.exe", qr, "QRSCP", args);

                    Assert.Contains("<text>OK</text>", output);
                    Assert.Equal(total, Value(output, "Total"));
                    // Entry times are the gaps between arrivals, so they add up to at most the total time.
                    Assert.True(Value(output, "Total Time") + 0.01 >= Value(output, "Entry Time Avg") * total, output);
                }
            }
        }

        [Fact]
        public void FindErrorsGiveErrorDocuments()
        {
            using (Peer qr = Peer.FromDumps("qr"))
            {
                // A key that no patient has yields this error text rather than a Total of 0.
                Assert.Contains("<text>error No Response form Server</text>", Sensor("DicomFindSensor.exe", qr, "QRSCP", "-type=PT -key=NOBODY"));
                Assert.Contains("<text>DicomNetwork error Association rejected (permanent, service user: called AE title not recognized)</text>",
                    Sensor("DicomFindSensor.exe", qr, "WRONG", "-type=PT"));
            }
        }

        [Fact]
        public void J03_WorklistEntriesAreCountedPerStation()
        {
            using (Peer wl = Peer.FromDumps("wl"))
            {
                // With -display=NAM, each station gets its own channel, counting its entries: 2 +
                // 1 gives the Total of 3.
                string output = Sensor("DicomMwlSensor.exe", wl, "WLMSCP", "-filter=AET -display=NAM");

                Assert.Contains("<text>OK</text>", output);
                Assert.Equal(2, Value(output, "MR ROOM 1"));
                Assert.Equal(1, Value(output, "CT ROOM 1"));
                Assert.Equal(3, Value(output, "Total"));
                Assert.True(Value(output, "Result Response Max") > 0, output);
            }
        }

        [Fact]
        public void WorklistFiltersSelectEntries()
        {
            using (Peer wl = Peer.FromDumps("wl"))
            {
                string output = Sensor("DicomMwlSensor.exe", wl, "WLMSCP", "-filter=MOD -value=CT -display=MOD");
                Assert.Equal(1, Value(output, "CT"));
                Assert.Equal(1, Value(output, "Total"));

                output = Sensor("DicomMwlSensor.exe", wl, "WLMSCP", "-filter=AET -value=MRSTATION -display=AET");
                Assert.Equal(2, Value(output, "MRSTATION"));
                // Filtering on one AE title leaves the other station out of the output entirely.
                Assert.DoesNotContain("CTSTATION", output);

                output = Sensor("DicomMwlSensor.exe", wl, "WLMSCP", "-filter=AET -value=NOSUCH");
                // No match still prints a Total channel of 0 next to the message.
                Assert.Contains("<text>No MWL entrys found</text>", output);
                Assert.Equal(0, Value(output, "Total"));
            }
        }

        [Fact]
        public void WorklistFailureStatusGivesErrorDocument()
        {
            // Without its lock file wlmscpfs answers the query with a failure status (A700, out of resources).
            string work = Run.TempDir();
            // Giving the peer a known work folder lets the test delete a file the running server
            // depends on.
            using (Peer wl = Peer.FromDumps("wl", work))
            {
                File.Delete(Path.Combine(work, "WLMSCP", "lockfile"));
                Assert.Contains("<text>Dicom error Failed to get C-Find Response</text>", Sensor("DicomMwlSensor.exe", wl, "WLMSCP", "-filter=AET"));
            }
        }
    }
}
