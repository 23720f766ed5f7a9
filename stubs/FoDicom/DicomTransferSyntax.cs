// Replacement of fo-dicom (not served by NuGet): the uncompressed little endian transfer syntaxes (PS3.5 section 10).
namespace Dicom
{
    public sealed class DicomTransferSyntax
    {
        private DicomTransferSyntax(DicomUID uid, bool isExplicitVR)
        {
            UID = uid;
            IsExplicitVR = isExplicitVR;
        }

        internal DicomUID UID { get; }

        internal bool IsExplicitVR { get; }

        public override string ToString()
        {
            return UID.Name;
        }

        /// <summary>The syntax of that UID, or null when it is none of these.</summary>
        internal static DicomTransferSyntax Parse(string uid)
        {
            if (uid == ExplicitVRLittleEndian.UID.UID) return ExplicitVRLittleEndian;
            if (uid == ImplicitVRLittleEndian.UID.UID) return ImplicitVRLittleEndian;
            return null;
        }

        public static readonly DicomTransferSyntax ImplicitVRLittleEndian = new DicomTransferSyntax(DicomUID.ImplicitVRLittleEndian, false);
        public static readonly DicomTransferSyntax ExplicitVRLittleEndian = new DicomTransferSyntax(DicomUID.ExplicitVRLittleEndian, true);
    }
}
