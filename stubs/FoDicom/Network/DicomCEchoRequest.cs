// Replacement of fo-dicom (not served by NuGet): C-ECHO-RQ of the Verification service (PS3.7 section 9.1.5).
namespace Dicom.Network
{
    public class DicomCEchoRequest : DicomRequest
    {
        public delegate void ResponseDelegate(DicomCEchoRequest request, DicomCEchoResponse response);

        /// <summary>
        /// Unlike fo-dicom, whose constructor accepts an optional priority, this stub takes no
        /// priority.
        /// </summary>
        public DicomCEchoRequest() : base(0x0030, DicomUID.Verification, null)
        {
        }

        public ResponseDelegate OnResponseReceived { get; set; }

        internal override DicomResponse CreateResponse(DicomDataset command, DicomDataset dataset)
        {
            return new DicomCEchoResponse(command, dataset);
        }

        internal override void PostResponse(DicomResponse response)
        {
            OnResponseReceived?.Invoke(this, (DicomCEchoResponse)response);
        }
    }
}
