/*
 * Runs HL7Sensor.exe under Mono against three kinds of loopback peer and checks the PRTG XML it
 * prints. An MllpPeer that acknowledges gives response-time channels and records the messages it
 * received. A port with no listener gives a connection error. A raw TcpListener that sends a
 * chosen reply gives HL7-level errors. All the sender and receiver names come from the Names
 * constant.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tests.Common;
using Xunit;

namespace Hl7.Tests
{
    public class Hl7SensorTests
    {
        /// <summary>
        /// These four names appear as fields 3 to 6 of the MSH segment in every message sent.
        /// </summary>
        private const string Names = "-host=127.0.0.1 -sendApp=PRTG -sendFac=PROBE1 -recvApp=RIS -recvFac=HOSP";

        [Fact]
        public void J09_RoundTripsToReceiverGiveResponseChannels()
        {
            using (MllpPeer responder = new MllpPeer())
            {
                // -count=3 sends three messages, with -delay=10 between them.
                string output = Run.Mono("HL7Sensor.exe", Names + " -port=" + responder.Port + " -count=3 -delay=10");
                string received = responder.Stop();

                Assert.DoesNotContain("<error>", output);
                Assert.Contains("<channel>MSH Response Min</channel>", output);
                Assert.Contains("<channel>MSH Response Max</channel>", output);
                Assert.Contains("<channel>MSH Response Avg</channel>", output);
                // Each MSH line needs a 12-digit timestamp, type ADT_A01, processing id D and
                // version 2.5, and three are expected for -count=3.
                Assert.Equal(3, Regex.Matches(received, @"^MSH\|\^~\\&\|PRTG\|PROBE1\|RIS\|HOSP\|\d{12}\|\|ADT_A01\|\|D\|2\.5$", RegexOptions.Multiline).Count);
                Assert.Equal(3, Regex.Matches(received, @"^MSA\|AA\|", RegexOptions.Multiline).Count);
            }
        }

        [Theory]
        [InlineData("", "Error Connection refused")]
        [InlineData("-message=Z99", "Error Value cannot be null")] // no such v2.5 message structure
        public void ErrorsWithoutReceiverGiveErrorDocument(string args, string text)
        {
            // Nothing listens on this port, so the first case is refused, and the second case
            // fails before any connection is needed.
            int port = Run.FreePort();

            string output = Run.Mono("HL7Sensor.exe", Names + " -port=" + port + " " + args);

            Assert.Contains("<error>1</error>", output);
            Assert.Contains("<text>" + text, output);
        }

        [Theory]
        [InlineData("\x0BMSH|^~\\&|RIS|HOSP|PRTG|PROBE1|20240101||ADT^A01|1|D|2.5\r\x1C\r", "HL7 Error Not acknowledged")]
        [InlineData("", "HL7 Error The connection closed without a reply")]
        public async Task ReplyWithoutAckIsHl7Error(string reply, string text)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint
            // below.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task peer = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    int b;
                    // Reads until 0x1C, the MLLP end-of-block byte, or until the stream ends (-1),
                    // so a closed connection cannot make the loop spin forever.
                    while ((b = stream.ReadByte()) != 0x1C && b >= 0)
                    {
                    }
                    // Consumes the carriage return that follows 0x1C in MLLP framing.
                    stream.ReadByte();
                    byte[] bytes = Encoding.UTF8.GetBytes(reply);
                    // The first case sends a framed message with no MSA segment, and the empty
                    // case sends nothing before the connection closes.
                    stream.Write(bytes, 0, bytes.Length);
                }
            });

            string output = Run.Mono("HL7Sensor.exe", Names + " -port=" + ((IPEndPoint)listener.LocalEndpoint).Port + " -count=1");
            // The wait is capped at 5 seconds, so the test still finishes if the sensor never
            // connected and the accept never returns.
            await Task.WhenAny(peer, Task.Delay(5000));
            listener.Stop();

            Assert.Contains("<error>1</error>", output);
            Assert.Contains("<text>" + text, output);
        }
    }
}
