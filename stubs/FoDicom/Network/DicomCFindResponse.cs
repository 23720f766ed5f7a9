// Replacement of fo-dicom (not served by NuGet): C-FIND-RSP (PS3.7 section 9.3.2.2); pending responses carry a
// matching identifier.
namespace Dicom.Network
{
    public class DicomCFindResponse : DicomResponse
    {
        internal DicomCFindResponse(DicomDataset command, DicomDataset dataset) : base(command, dataset)
        {
        }
    }
}
