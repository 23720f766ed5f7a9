// Replacement of fo-dicom (not served by NuGet): a presentation context proposed in an A-ASSOCIATE-RQ and the result
// the peer gave it in the A-ASSOCIATE-AC (PS3.8 sections 9.3.2.2 and 9.3.3.2).
using System.Collections.Generic;

namespace Dicom.Network
{
    /// <summary>The result codes of PS3.8 table 9-18; Proposed until the peer answered.</summary>
    public enum DicomPresentationContextResult : byte
    {
        Accept = 0,
        RejectUser = 1,
        RejectNoReason = 2,
        RejectAbstractSyntaxNotSupported = 3,
        RejectTransferSyntaxesNotSupported = 4,
        Proposed = 255
    }

    public class DicomPresentationContext
    {
        /// <summary>The ID is given anew (1, 3, 5, ...) when the context is proposed.</summary>
        public DicomPresentationContext(byte pcid, DicomUID abstractSyntax)
        {
            ID = pcid;
            AbstractSyntax = abstractSyntax;
            Result = DicomPresentationContextResult.Proposed;
        }

        public byte ID { get; internal set; }

        public DicomUID AbstractSyntax { get; }

        public DicomPresentationContextResult Result { get; internal set; }

        internal DicomTransferSyntax AcceptedTransferSyntax { get; set; }

        internal List<DicomTransferSyntax> TransferSyntaxes { get; } = new List<DicomTransferSyntax>();

        public void AddTransferSyntax(DicomTransferSyntax ts)
        {
            if (!TransferSyntaxes.Contains(ts))
                TransferSyntaxes.Add(ts);
        }
    }
}
