// Replacement of fo-dicom (not served by NuGet): single values of a data set converted to the type asked for
// (DicomDataset.ConvertValue).

namespace Dicom
{
    public static class DicomDatasetExtensions
    {
        /// <summary>The element's one value; throws when the element is absent or holds another number of values.</summary>
        public static T GetSingleValue<T>(this DicomDataset dataset, DicomTag tag)
        {
            object[] values = dataset.Values(tag);
            if (values == null)
                throw new DicomException("Tag " + tag + " not found in dataset");
            if (values.Length != 1)
                throw new DicomException("Tag " + tag + " holds " + values.Length + " values, not one");
            return DicomDataset.ConvertValue<T>(values[0]);
        }

        /// <summary>The element's one value, or the default when it is absent or holds another number of values.</summary>
        public static T GetSingleValueOrDefault<T>(this DicomDataset dataset, DicomTag tag, T defaultValue)
        {
            object[] values = dataset.Values(tag);
            return values == null || values.Length != 1 ? defaultValue : DicomDataset.ConvertValue<T>(values[0]);
        }
    }
}
