using Dicom.Log;
using Dicom.Network;
using Lordalix.Config;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace DicomUtils {
    public class Client : IClient {

        /// <summary>
        /// Incremented on every construction and used as the log prefix number; not synchronized
        /// across threads.
        /// </summary>
        public static int ClientCount { get; set; }

        /// <summary>
        /// Use a timeout that is 10 seconds smaller than the process runtime.
        /// This allows us to properly close connections and maybe even submit a clean config to prtg.
        /// Prtg may ignore the result and timeout the process on its own accord but we may can set a useful
        /// result before being forcefully terminated.
        /// </summary>
        public static Client Create(Config config) {
            // Deadline is process start plus the configured timeout minus ten seconds, e.g.
            // timeout 60 gives start + 50 s, regardless of how long setup already took.
            DateTime deadline = Process.GetCurrentProcess().StartTime + TimeSpan.FromSeconds((int) config["timeout"]) - TimeSpan.FromSeconds(TIMEOUT_REDUCTION_S);
            return new Client(config["host"] as String, (int) config["port"], config["SourceAET"] as string, config["TargetAET"] as string, deadline);
        }

        private readonly int _clientId;
        private readonly DicomClient _client;
        private readonly ProxyLogger _proxyLogger;
        private readonly string _host;
        private readonly int _port;
        private readonly string _caller;
        private readonly string _callee;
        private readonly DateTime _maxTime;
        public DateTime LastSend { get; private set; }
        public TimeSpan ResponseTime { get; private set; }

        private const int MIN_SEND_TIME_MS = 100;
        private const int TIMEOUT_REDUCTION_S = 10;

        public Client(String host, int port, string caller, string callee, DateTime maxTime) {
            _clientId = ClientCount++;
            _host = host;
            _port = port;
            _caller = caller;
            _callee = callee;
            _maxTime = maxTime;
            _client = new DicomClient();
            // Wraps the client's own logger so entries are cached and prefixed, e.g. id 7 gives
            // "C007".
            _proxyLogger = new ProxyLogger(_client.Logger, $"C{_clientId:000}");
            _client.Logger = _proxyLogger;
            // Zero for both invoked and performed operations is passed on to the client before any
            // request is queued.
            _client.NegotiateAsyncOps(0, 0);
        }
        public List<LogEntry> LogEntries { get { return _proxyLogger.LogStorage; } }

        public void Send(DicomRequest request) {
            _client.AddRequest(request);
            Send();
        }

        public void Send(IEnumerable<DicomRequest> requests) {
            foreach(DicomRequest request in requests) {
                _client.AddRequest(request);
            }
            Send();
        }

        private void Send() {
            LastSend = DateTime.Now;
            Stopwatch sw = Stopwatch.StartNew();
            // Recomputed at each send, so later sends get only what is left of the shared deadline
            // and may be negative.
            TimeSpan timeout = (_maxTime - DateTime.Now);
            _proxyLogger.Log(LogLevel.Info, $"Max Remaining Time: {timeout.TotalMilliseconds} ms");
            // Below 100 ms nothing is sent and a TimeoutException is thrown instead.
            if (timeout > TimeSpan.FromMilliseconds(MIN_SEND_TIME_MS)) { // prevent exceptions that may have to do with timeout values that are too low
                Task t = _client.SendAsync(_host, _port, false, _caller, _callee);
                // On expiry the association is aborted before throwing, so the caller always sees
                // TimeoutException, not a late result.
                if (!t.Wait(timeout)) {
                    _client.Abort();
                    _proxyLogger.Error("Aborted request after execution timeout.");
                    throw new TimeoutException();
                }
            } else {
                _proxyLogger.Error("Skipped request because remaining time is to short.");
                throw new TimeoutException();
            }
            // ResponseTime is only updated after a completed send; on timeout it keeps the
            // previous value.
            sw.Stop();
            ResponseTime = sw.Elapsed;
        }
    }
}
