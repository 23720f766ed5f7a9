// Replacement of fo-dicom (not served by NuGet): failures of the network layer (refused connection, rejected or
// aborted association, protocol errors).
using System;

namespace Dicom.Network
{
    public class DicomNetworkException : DicomException
    {
        public DicomNetworkException(string message) : base(message)
        {
        }

        public DicomNetworkException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
