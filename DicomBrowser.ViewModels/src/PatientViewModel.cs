/*
 * Exposes patient details read from the dataset of the image passed to SetDicomImage, re-reading
 * them on every get. Until an image is set, or after null is set, the string getters give null,
 * SpeciesInfo a single space and InfoTag an empty string.
 */
using Dicom;
using DicomLibrary;
using System;

namespace DicomBrowser.ViewModels
{
    public class PatientViewModel
    {
        private DicomImageHost _dicomImage;

        public string SpeciesInfo => _dicomImage?.Dataset.GetSingleValueOrDefault(DicomTag.PatientSex, string.Empty) + " " + _dicomImage?.Dataset.GetSingleValueOrDefault(DicomTag.PatientSpeciesDescription, string.Empty);

        public string UID => _dicomImage?.Dataset.GetSingleValueOrDefault(DicomTag.PatientID, string.Empty);

        public DateTime? DOB => _dicomImage?.Dataset.GetSingleValueOrDefault<DateTime?>(DicomTag.PatientBirthDate, default);

        public string AccessionNumber => _dicomImage?.Dataset.GetSingleValueOrDefault(DicomTag.AccessionNumber, string.Empty);

        public string ReferralDoctor => _dicomImage?.Dataset.GetSingleValueOrDefault(DicomTag.ReferringPhysicianName, string.Empty);

        public string InfoTag
        {
            get
            {
                var dob = _dicomImage?.Dataset.GetSingleValueOrDefault<DateTime?>(DicomTag.PatientBirthDate, default);
                // A missing birth date, or one at DateTime.MinValue, gives the name alone; the ??
                // turns a null name into an empty string.
                if (!dob.HasValue || dob.Value <= DateTime.MinValue)
                    return _dicomImage?.Dataset.GetSingleValueOrDefault(DicomTag.PatientName, string.Empty) ?? "";
                DateTime today = DateTime.Today;
                int years = today.Year - dob.Value.Year;
                // Drops a year when this year's birthday is still ahead: for someone born in June,
                // viewed in March, the plain year difference counts one birthday too many.
                if (dob > today.AddYears(-years)) years--;
                var age = $", {years:0} y.o.";
                return _dicomImage?.Dataset.GetSingleValueOrDefault(DicomTag.PatientName, string.Empty) + age;
            }
        }

        public void SetDicomImage(DicomImageHost dicomImage)
        {
            _dicomImage = dicomImage;
        }
    }
}
