/*
 * Runs the example program under Mono against a local MLLP peer, or against a port with no
 * listener, and checks the HL7 text exchanged and the result it prints.
 */
using Tests.Common;
using Xunit;

namespace RadDotNetCtrls.Tests
{
    public class HL7MessageTests
    {
        [Fact]
        public void J28_ReportMessageIsAcknowledged()
        {
            using (MllpPeer responder = new MllpPeer())
            {
                string output = Run.Mono("Rad.DotNetCtrls.Example.exe", "hl7 127.0.0.1 " + responder.Port);
                // Stop runs after the program has exited and returns the text the segment checks
                // below read.
                string received = responder.Stop();

                Assert.Contains("Success: True", output);
                Assert.Contains("|ORU^R01^ORU_R01|", received);
                Assert.Contains("PID|1||100||PATIENT^TEST||||||||||||||000001234", received);
                Assert.Contains("OBR|1|6849597.8966-1|141|71020^CHEST 2 VIEWS^C4|", received);
                Assert.Contains("OBX|2|TX|&GDT^Report^L||Lungs are clear.||||||V", received);
                Assert.Contains("MSA|AA|", received);
            }
        }

        [Fact]
        public void ClosedPortGivesFailureInResult()
        {
            // No listener is started on this port, so the connection should be refused and
            // reported in the printed result.
            int port = Run.FreePort();

            string output = Run.Mono("Rad.DotNetCtrls.Example.exe", "hl7 127.0.0.1 " + port);

            Assert.Contains("Success: False", output);
            Assert.Contains("Message: Connection refused", output);
        }
    }
}
