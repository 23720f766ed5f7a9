// Replacement of fo-dicom (not served by NuGet): the status of a DIMSE response (PS3.7 annex C); statuses are equal
// when their codes are.
namespace Dicom.Network
{
    internal enum DicomState
    {
        Success,
        Cancel,
        Pending,
        Warning,
        Failure
    }

    public sealed class DicomStatus
    {
        private DicomStatus(ushort code, DicomState state, string description)
        {
            Code = code;
            State = state;
            Description = description;
        }

        internal ushort Code { get; }

        internal DicomState State { get; }

        internal string Description { get; }

        public static readonly DicomStatus Success = new DicomStatus(0x0000, DicomState.Success, "Success");
        public static readonly DicomStatus Pending = new DicomStatus(0xFF00, DicomState.Pending, "Pending");

        /// <summary>The status of a response code, classified by the ranges of PS3.7 annex C.</summary>
        internal static DicomStatus Lookup(ushort code)
        {
            if (code == Success.Code) return Success;
            if (code == Pending.Code) return Pending;
            if (code == 0xFF01) return new DicomStatus(code, DicomState.Pending, "Pending (optional keys not supported)");
            if (code == 0xFE00) return new DicomStatus(code, DicomState.Cancel, "Cancel");
            if (code == 0x0001 || (code & 0xF000) == 0xB000) return new DicomStatus(code, DicomState.Warning, "Warning");
            return new DicomStatus(code, DicomState.Failure, "Failure");
        }

        public override bool Equals(object obj)
        {
            return obj is DicomStatus other && other.Code == Code;
        }

        public override int GetHashCode()
        {
            return Code;
        }

        public override string ToString()
        {
            return string.Format("{0} [0x{1:X4}]", Description, Code);
        }
    }
}
