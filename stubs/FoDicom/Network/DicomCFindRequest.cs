// Replacement of fo-dicom (not served by NuGet): C-FIND-RQ (PS3.7 section 9.1.2) with the identifiers of the
// Query/Retrieve (PS3.4 annex C) and Modality Worklist (PS3.4 annex K) information models. Empty keys are return keys
// (universal matching).
namespace Dicom.Network
{
    public class DicomCFindRequest : DicomRequest
    {
        public delegate void ResponseDelegate(DicomCFindRequest request, DicomCFindResponse response);

        private DicomCFindRequest(DicomUID sopClassUID, DicomDataset identifier) : base(0x0020, sopClassUID, identifier)
        {
        }

        public ResponseDelegate OnResponseReceived { get; set; }

        /// <summary>Patient level of the Patient Root model.</summary>
        public static DicomCFindRequest CreatePatientQuery(string patientId)
        {
            DicomDataset identifier = new DicomDataset()
                .Add(DicomTag.QueryRetrieveLevel, "PATIENT")
                .Add(DicomTag.PatientID, patientId)
                .Add(DicomTag.PatientName, null)
                .Add(DicomTag.PatientBirthDate, null)
                .Add(DicomTag.PatientSex, null);
            return new DicomCFindRequest(DicomUID.PatientRootQueryRetrieveInformationModelFIND, identifier);
        }

        /// <summary>Study level of the Study Root model.</summary>
        public static DicomCFindRequest CreateStudyQuery(string patientId, string patientName, DicomDateRange studyDateTime, string accession, string studyId, string modalitiesInStudy, string studyInstanceUid)
        {
            DicomDataset identifier = new DicomDataset()
                .Add(DicomTag.QueryRetrieveLevel, "STUDY")
                .Add(DicomTag.PatientID, patientId)
                .Add(DicomTag.PatientName, patientName)
                .Add(DicomTag.StudyDate, studyDateTime?.Format("yyyyMMdd"))
                .Add(DicomTag.StudyTime, studyDateTime?.Format("HHmmss"))
                .Add(DicomTag.AccessionNumber, accession)
                .Add(DicomTag.StudyID, studyId)
                .Add(DicomTag.ModalitiesInStudy, modalitiesInStudy)
                .Add(DicomTag.StudyInstanceUID, UidKey(studyInstanceUid))
                .Add(DicomTag.StudyDescription, null);
            return new DicomCFindRequest(DicomUID.StudyRootQueryRetrieveInformationModelFIND, identifier);
        }

        /// <summary>Series level of the Study Root model, below the study of that UID.</summary>
        public static DicomCFindRequest CreateSeriesQuery(string studyInstanceUid, string modality)
        {
            DicomDataset identifier = new DicomDataset()
                .Add(DicomTag.QueryRetrieveLevel, "SERIES")
                .Add(DicomTag.StudyInstanceUID, UidKey(studyInstanceUid))
                .Add(DicomTag.SeriesInstanceUID, null)
                .Add(DicomTag.Modality, modality)
                .Add(DicomTag.SeriesNumber, null)
                .Add(DicomTag.SeriesDescription, null);
            return new DicomCFindRequest(DicomUID.StudyRootQueryRetrieveInformationModelFIND, identifier);
        }

        /// <summary>Modality worklist query; the station, modality and date keys go into the one Scheduled Procedure Step item.</summary>
        public static DicomCFindRequest CreateWorklistQuery(string patientId, string patientName, string stationAE, string stationName, string modality, DicomDateRange scheduledDateTime)
        {
            DicomDataset step = new DicomDataset()
                .Add(DicomTag.ScheduledStationAETitle, stationAE)
                .Add(DicomTag.ScheduledProcedureStepStartDate, scheduledDateTime?.Format("yyyyMMdd"))
                .Add(DicomTag.ScheduledProcedureStepStartTime, scheduledDateTime?.Format("HHmmss"))
                .Add(DicomTag.Modality, modality)
                .Add(DicomTag.ScheduledPerformingPhysicianName, null)
                .Add(DicomTag.ScheduledProcedureStepDescription, null)
                .Add(DicomTag.ScheduledProcedureStepID, null)
                .Add(DicomTag.ScheduledStationName, stationName);
            DicomDataset identifier = new DicomDataset()
                .Add(DicomTag.AccessionNumber, null)
                .Add(DicomTag.PatientName, patientName)
                .Add(DicomTag.PatientID, patientId)
                .Add(DicomTag.StudyInstanceUID, null)
                .Add(DicomTag.RequestedProcedureDescription, null)
                .Add(DicomTag.RequestedProcedureID, null)
                .Add(new DicomSequence(DicomTag.ScheduledProcedureStepSequence, step));
            return new DicomCFindRequest(DicomUID.ModalityWorklistInformationModelFIND, identifier);
        }

        /// <summary>
        /// UIDs have no wildcard matching (PS3.4 C.2.2.2.4), so a lone "*" asking for any UID is sent as the zero-length
        /// value of universal matching (C.2.2.2.3).
        /// </summary>
        private static string UidKey(string uid)
        {
            return uid == "*" ? null : uid;
        }

        /// <summary>C-FIND-RQ also carries the priority (0000H: medium).</summary>
        internal override DicomDataset CreateCommand()
        {
            return base.CreateCommand().Add(DicomTag.Priority, (ushort)0x0000);
        }

        internal override DicomResponse CreateResponse(DicomDataset command, DicomDataset dataset)
        {
            return new DicomCFindResponse(command, dataset);
        }

        internal override void PostResponse(DicomResponse response)
        {
            OnResponseReceived?.Invoke(this, (DicomCFindResponse)response);
        }
    }
}
