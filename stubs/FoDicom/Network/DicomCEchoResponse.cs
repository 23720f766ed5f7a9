// Replacement of fo-dicom (not served by NuGet): C-ECHO-RSP (PS3.7 section 9.3.5.2).
namespace Dicom.Network
{
    public class DicomCEchoResponse : DicomResponse
    {
        internal DicomCEchoResponse(DicomDataset command, DicomDataset dataset) : base(command, dataset)
        {
        }
    }
}
