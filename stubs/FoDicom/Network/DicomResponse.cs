// Replacement of fo-dicom (not served by NuGet): a DIMSE response (PS3.7 section 9) with its status and data set.
namespace Dicom.Network
{
    public abstract class DicomResponse
    {
        internal DicomResponse(DicomDataset command, DicomDataset dataset)
        {
            Status = DicomStatus.Lookup(command.Get<ushort>(DicomTag.Status, 0));
            ErrorComment = command.Get<string>(DicomTag.ErrorComment, null);
            Dataset = dataset;
        }

        public DicomStatus Status { get; }

        internal string ErrorComment { get; }

        public DicomDataset Dataset { get; }

        public bool HasDataset
        {
            get { return Dataset != null; }
        }
    }
}
