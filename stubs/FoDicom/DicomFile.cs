// Replacement of fo-dicom (not served by NuGet): a DICOM file, read as PS3.10 section 7 lays it out: a 128-byte
// preamble, "DICM", the file meta information in explicit VR little endian, then the data set in the transfer syntax
// that the meta information names (implicit or explicit VR little endian).
using System.IO;
using System.Text;
using Dicom.IO;

namespace Dicom
{
    public sealed class DicomFile
    {
        private DicomFile(DicomDataset dataset)
        {
            Dataset = dataset;
        }

        public DicomDataset Dataset { get; }

        public static DicomFile Open(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (data.Length < 144 || Encoding.ASCII.GetString(data, 128, 4) != "DICM")
                throw new DicomException("Not a DICOM file (no DICM after the preamble): " + fileName);

            // The group length (0002,0000) UL comes first: 8 bytes of header, then its 4-byte value.
            DicomDataset groupLength = DicomDatasetCodec.Decode(data, 132, 12, true);
            int metaEnd = 144 + (int)groupLength.GetSingleValue<uint>(DicomTag.FileMetaInformationGroupLength);
            if (metaEnd > data.Length)
                throw new DicomException("File meta information runs past the end of " + fileName);
            DicomDataset meta = DicomDatasetCodec.Decode(data, 132, metaEnd - 132, true);

            string uid = meta.GetSingleValue<string>(DicomTag.TransferSyntaxUID);
            DicomTransferSyntax syntax = DicomTransferSyntax.Parse(uid);
            if (syntax == null)
                throw new DicomException("Unsupported transfer syntax " + uid + " in " + fileName);
            return new DicomFile(DicomDatasetCodec.Decode(data, metaEnd, data.Length - metaEnd, syntax.IsExplicitVR));
        }
    }
}
