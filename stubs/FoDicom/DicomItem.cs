// Replacement of fo-dicom (not served by NuGet): one entry of a data set, an element or a sequence (PS3.5 section 7).
namespace Dicom
{
    public abstract class DicomItem
    {
        protected DicomItem(DicomTag tag, string vr)
        {
            Tag = tag;
            VR = vr;
        }

        public DicomTag Tag { get; }

        /// <summary>The two-letter value representation (PS3.5 section 6.2).</summary>
        public string VR { get; }
    }
}
