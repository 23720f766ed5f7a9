// Replacement of fo-dicom (not served by NuGet): a DIMSE request (PS3.7 section 9) with its command set and, for
// queries, its identifier data set.
namespace Dicom.Network
{
    public abstract class DicomRequest
    {
        internal DicomRequest(ushort commandField, DicomUID sopClassUID, DicomDataset dataset)
        {
            CommandField = commandField;
            SOPClassUID = sopClassUID;
            Dataset = dataset;
        }

        internal ushort CommandField { get; }

        internal DicomUID SOPClassUID { get; }

        internal DicomDataset Dataset { get; }

        internal ushort MessageID { get; set; }

        /// <summary>The command set without its group length; Command Data Set Type 0101H means no data set.</summary>
        internal virtual DicomDataset CreateCommand()
        {
            return new DicomDataset()
                .Add(DicomTag.AffectedSOPClassUID, SOPClassUID.UID)
                .Add(DicomTag.CommandField, CommandField)
                .Add(DicomTag.MessageID, MessageID)
                .Add(DicomTag.CommandDataSetType, Dataset == null ? (ushort)0x0101 : (ushort)0x0000);
        }

        internal abstract DicomResponse CreateResponse(DicomDataset command, DicomDataset dataset);

        /// <summary>Hands a response to the request's handler.</summary>
        internal abstract void PostResponse(DicomResponse response);
    }
}
