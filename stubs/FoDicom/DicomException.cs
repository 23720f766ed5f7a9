// Replacement of fo-dicom (not served by NuGet): base exception of the DICOM library.
using System;

namespace Dicom
{
    public class DicomException : Exception
    {
        public DicomException(string message) : base(message)
        {
        }

        public DicomException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
