using System.IO;
using Tests.Common;
using Xunit;

namespace CustomSensors.Tests
{
    /// <summary>
    /// The FTP file count sensor as a program: its options, and the result, error and help it
    /// prints with their exit codes. Counting listed files is blocked by the hidden listing
    /// patterns, so only an empty folder is counted here.
    /// </summary>
    public class FtpSensorTests
    {
        private const string Exe = "FTPFileCount.exe";

        [Fact]
        public void OptionsReachTheServerAndTheResultIsReported()
        {
            using (FtpPeer peer = new FtpPeer())
            {
                Directory.CreateDirectory(Path.Combine(peer.Root, "data"));
                string server = " -ff=127.0.0.1:" + peer.Port;

                string output = Run.Mono(Exe, "-su=count -fu=user -fp=pass -ft=/data/ /p" + server, out int code, "");
                Assert.Equal("<prtg><result><channel>Value</channel><value>0</value></result><text>There are 0 . Files on the server.</text></prtg>", output.Trim());
                Assert.Equal(0, code);

                output = Run.Mono(Exe, "-su=count -fu=user -fp=wrong -ft=/data/ /p" + server, out code, "");
                Assert.StartsWith("<prtg><error>1</error><text>ErrorDetails:", output);
                Assert.Contains("(530)", output);
                Assert.Equal(2, code);

                output = Run.Mono(Exe, "", out code, "-su=count -fu=user -fp=pass -ft=/none/ /p" + server);
                Assert.Contains("(550)", output);
                Assert.Equal(2, code);
            }
        }

        [Fact]
        public void HelpIsShownWhenAnOptionIsMissing()
        {
            string output = Run.Mono(Exe, "-su=count -fu=user -ff=127.0.0.1 -ft=/data/", out int code, "");

            Assert.StartsWith("Count files on remote FTP server\nUsage: FTPFileCount.exe -cs=", output.Replace("\r", ""));
            Assert.Equal(2, code);
        }
    }
}
