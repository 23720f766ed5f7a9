// Replacement of fo-dicom (not served by NuGet): data element tags and their value representations (PS3.6, PS3.7 annex E).
using System;
using System.Collections.Generic;

namespace Dicom
{
    public sealed class DicomTag : IEquatable<DicomTag>, IComparable<DicomTag>
    {
        private static readonly Dictionary<DicomTag, string> VRs = new Dictionary<DicomTag, string>();

        public DicomTag(ushort group, ushort element)
        {
            Group = group;
            Element = element;
        }

        public ushort Group { get; }

        public ushort Element { get; }

        /// <summary>The value representation of the dictionary, "UN" for a tag it does not hold.</summary>
        internal string DictionaryVR
        {
            // Only tags defined through Define below have a dictionary VR here, so any other
            // standard tag gives UN, unlike fo-dicom, whose dictionary covers the whole standard
            // and gives each tag its own VR.
            get { return VRs.TryGetValue(this, out string vr) ? vr : Element == 0 ? "UL" : "UN"; }
        }

        private static DicomTag Define(ushort group, ushort element, string vr)
        {
            DicomTag tag = new DicomTag(group, element);
            VRs[tag] = vr;
            return tag;
        }

        public bool Equals(DicomTag other)
        {
            return other != null && other.Group == Group && other.Element == Element;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DicomTag);
        }

        public override int GetHashCode()
        {
            return (Group << 16) | Element;
        }

        public int CompareTo(DicomTag other)
        {
            return ((uint)GetHashCode()).CompareTo((uint)other.GetHashCode());
        }

        public override string ToString()
        {
            return string.Format("({0:X4},{1:X4})", Group, Element);
        }

        internal static readonly DicomTag CommandGroupLength = Define(0x0000, 0x0000, "UL");
        internal static readonly DicomTag AffectedSOPClassUID = Define(0x0000, 0x0002, "UI");
        internal static readonly DicomTag CommandField = Define(0x0000, 0x0100, "US");
        internal static readonly DicomTag MessageID = Define(0x0000, 0x0110, "US");
        internal static readonly DicomTag MessageIDBeingRespondedTo = Define(0x0000, 0x0120, "US");
        internal static readonly DicomTag Priority = Define(0x0000, 0x0700, "US");
        internal static readonly DicomTag CommandDataSetType = Define(0x0000, 0x0800, "US");
        internal static readonly DicomTag Status = Define(0x0000, 0x0900, "US");
        internal static readonly DicomTag ErrorComment = Define(0x0000, 0x0902, "LO");

        internal static readonly DicomTag FileMetaInformationGroupLength = Define(0x0002, 0x0000, "UL");
        internal static readonly DicomTag TransferSyntaxUID = Define(0x0002, 0x0010, "UI");

        public static readonly DicomTag StudyDate = Define(0x0008, 0x0020, "DA");
        public static readonly DicomTag StudyTime = Define(0x0008, 0x0030, "TM");
        public static readonly DicomTag AccessionNumber = Define(0x0008, 0x0050, "SH");
        public static readonly DicomTag QueryRetrieveLevel = Define(0x0008, 0x0052, "CS");
        public static readonly DicomTag Modality = Define(0x0008, 0x0060, "CS");
        public static readonly DicomTag ModalitiesInStudy = Define(0x0008, 0x0061, "CS");
        public static readonly DicomTag ReferringPhysicianName = Define(0x0008, 0x0090, "PN");
        public static readonly DicomTag StudyDescription = Define(0x0008, 0x1030, "LO");
        public static readonly DicomTag SeriesDescription = Define(0x0008, 0x103E, "LO");
        public static readonly DicomTag PatientName = Define(0x0010, 0x0010, "PN");
        public static readonly DicomTag PatientID = Define(0x0010, 0x0020, "LO");
        public static readonly DicomTag PatientBirthDate = Define(0x0010, 0x0030, "DA");
        public static readonly DicomTag PatientSex = Define(0x0010, 0x0040, "CS");
        public static readonly DicomTag PatientSpeciesDescription = Define(0x0010, 0x2201, "LO");
        public static readonly DicomTag StudyInstanceUID = Define(0x0020, 0x000D, "UI");
        public static readonly DicomTag SeriesInstanceUID = Define(0x0020, 0x000E, "UI");
        public static readonly DicomTag StudyID = Define(0x0020, 0x0010, "SH");
        public static readonly DicomTag SeriesNumber = Define(0x0020, 0x0011, "IS");
        public static readonly DicomTag SamplesPerPixel = Define(0x0028, 0x0002, "US");
        public static readonly DicomTag PhotometricInterpretation = Define(0x0028, 0x0004, "CS");
        public static readonly DicomTag Rows = Define(0x0028, 0x0010, "US");
        public static readonly DicomTag Columns = Define(0x0028, 0x0011, "US");
        public static readonly DicomTag BitsAllocated = Define(0x0028, 0x0100, "US");
        public static readonly DicomTag BitsStored = Define(0x0028, 0x0101, "US");
        public static readonly DicomTag HighBit = Define(0x0028, 0x0102, "US");
        public static readonly DicomTag PixelRepresentation = Define(0x0028, 0x0103, "US");
        public static readonly DicomTag WindowCenter = Define(0x0028, 0x1050, "DS");
        public static readonly DicomTag WindowWidth = Define(0x0028, 0x1051, "DS");
        public static readonly DicomTag RescaleIntercept = Define(0x0028, 0x1052, "DS");
        public static readonly DicomTag RescaleSlope = Define(0x0028, 0x1053, "DS");
        public static readonly DicomTag RequestedProcedureDescription = Define(0x0032, 0x1060, "LO");
        public static readonly DicomTag ScheduledStationAETitle = Define(0x0040, 0x0001, "AE");
        public static readonly DicomTag ScheduledProcedureStepStartDate = Define(0x0040, 0x0002, "DA");
        public static readonly DicomTag ScheduledProcedureStepStartTime = Define(0x0040, 0x0003, "TM");
        public static readonly DicomTag ScheduledPerformingPhysicianName = Define(0x0040, 0x0006, "PN");
        public static readonly DicomTag ScheduledProcedureStepDescription = Define(0x0040, 0x0007, "LO");
        public static readonly DicomTag ScheduledProcedureStepID = Define(0x0040, 0x0009, "SH");
        public static readonly DicomTag ScheduledStationName = Define(0x0040, 0x0010, "SH");
        public static readonly DicomTag ScheduledProcedureStepSequence = Define(0x0040, 0x0100, "SQ");
        public static readonly DicomTag RequestedProcedureID = Define(0x0040, 0x1001, "SH");
        public static readonly DicomTag PixelData = Define(0x7FE0, 0x0010, "OW");

        internal static readonly DicomTag Item = new DicomTag(0xFFFE, 0xE000);
        internal static readonly DicomTag ItemDelimitationItem = new DicomTag(0xFFFE, 0xE00D);
        internal static readonly DicomTag SequenceDelimitationItem = new DicomTag(0xFFFE, 0xE0DD);
    }
}
