/*
 * Runs an external DICOM peer as a child process on a port that was free when chosen, and returns
 * only once that port accepts a TCP connection. The constructor starts the process with both
 * output streams redirected and drained in the background, so the child never stalls on a full
 * pipe. It then polls a loopback connect up to 100 times at 100 ms intervals, about 10 seconds in
 * all, and throws a TimeoutException if the peer never listens. Dispose kills the process and
 * waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Tests.Common;

namespace Dicom.Tests
{
    /// <summary>
    /// A dcmtk peer (storescp, or dcmqrscp/wlmscpfs through stubs/DicomPeers/peer.sh) on a free loopback port,
    /// stopped on Dispose.
    /// </summary>
    public sealed class Peer : IDisposable
    {
        /// <summary>
        /// Owned by this instance and ended only by Dispose.
        /// </summary>
        private readonly Process _process;

        public int Port { get; }

        private Peer(int port, string program, string args)
        {
            Port = port;
            _process = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Empty handlers still consume every line, which the asynchronous reads started below
            // need in order to keep the redirected pipes empty.
            _process.OutputDataReceived += (s, e) => { };
            _process.ErrorDataReceived += (s, e) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            // 100 attempts with a 100 ms sleep after each refused connect bound the wait to
            // roughly 10 seconds, plus the time each connect attempt takes.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // The first connect that succeeds proves the peer is listening; the client is
                    // closed at once and the constructor returns.
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // Reached only when all 100 attempts were refused, so a peer that failed to start
            // surfaces here rather than in a later test step.
            throw new TimeoutException(program + " " + args + " does not listen");
        }

        public static Peer StoreScp(string options = "")
        {
            int port = Run.FreePort();
            // The port goes last on the storescp command line, after any caller options and
            // --ignore.
            return new Peer(port, "storescp", options + " --ignore " + port);
        }

        /// <summary>kind "qr": dcmqrscp, AE QRSCP; kind "wl": wlmscpfs, AE WLMSCP; its files in work (default: a new folder).</summary>
        public static Peer FromDumps(string kind, string work = null)
        {
            int port = Run.FreePort();
            // peer.sh gets kind, port and work folder as three positional arguments, and a null
            // work becomes a fresh temporary folder.
            return new Peer(port, "bash", Path.Combine(Run.Dir, "DicomPeers", "peer.sh") + " " + kind + " " + port + " " + (work ?? Run.TempDir()));
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
