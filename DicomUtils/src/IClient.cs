/*
 * Contract for sending DICOM requests and reading back the last send time, response time and
 * captured log entries.
 */
using Dicom.Network;
using System;
using System.Collections.Generic;

namespace DicomUtils {
    public interface IClient {
        DateTime LastSend { get; }
        TimeSpan ResponseTime { get; }

        List<LogEntry> LogEntries { get; }

        void Send(DicomRequest request);
        void Send(IEnumerable<DicomRequest> requests);
    }
}
