// Replacement of fo-dicom (not served by NuGet): a sequence element, a list of item data sets (PS3.5 section 7.5).
using System.Collections.Generic;

namespace Dicom
{
    public sealed class DicomSequence : DicomItem
    {
        public DicomSequence(DicomTag tag, params DicomDataset[] items) : base(tag, "SQ")
        {
            Items = new List<DicomDataset>(items);
        }

        public List<DicomDataset> Items { get; }
    }
}
