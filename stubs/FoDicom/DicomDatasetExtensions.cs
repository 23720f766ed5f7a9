// Replacement of fo-dicom (not served by NuGet): single values of a data set converted to the type asked for, text
// as it stands, DA values (PS3.5 6.2, "yyyyMMdd") as dates, numbers and text through the invariant culture.
using System;
using System.Globalization;
using System.Linq;

namespace Dicom
{
    public static class DicomDatasetExtensions
    {
        /// <summary>The element's one value; throws when the element is absent or holds another number of values.</summary>
        public static T GetSingleValue<T>(this DicomDataset dataset, DicomTag tag)
        {
            object[] values = Values(dataset, tag);
            if (values == null)
                throw new DicomException("Tag " + tag + " not found in dataset");
            if (values.Length != 1)
                throw new DicomException("Tag " + tag + " holds " + values.Length + " values, not one");
            return Convert<T>(values[0]);
        }

        /// <summary>The element's one value, or the default when it is absent or holds another number of values.</summary>
        public static T GetSingleValueOrDefault<T>(this DicomDataset dataset, DicomTag tag, T defaultValue)
        {
            object[] values = Values(dataset, tag);
            return values == null || values.Length != 1 ? defaultValue : Convert<T>(values[0]);
        }

        private static object[] Values(DicomDataset dataset, DicomTag tag)
        {
            DicomItem item = dataset.Items.FirstOrDefault(i => i.Tag.Equals(tag));
            return item == null ? null : item is DicomElement element ? element.Values : new object[] { item };
        }

        private static T Convert<T>(object value)
        {
            if (value is T typed)
                return typed;
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(DateTime))
                return (T)(object)DateTime.ParseExact((string)value, "yyyyMMdd", CultureInfo.InvariantCulture);
            return (T)System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
