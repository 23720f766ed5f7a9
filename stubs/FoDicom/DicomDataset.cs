// Replacement of fo-dicom (not served by NuGet): a data set, its elements and sequences ordered by tag (PS3.5 section 7).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Dicom
{
    public class DicomDataset
    {
        private readonly SortedDictionary<DicomTag, DicomItem> _items = new SortedDictionary<DicomTag, DicomItem>();

        internal IEnumerable<DicomItem> Items
        {
            get { return _items.Values; }
        }

        internal DicomDataset Add(DicomItem item)
        {
            _items[item.Tag] = item;
            return this;
        }

        /// <summary>Adds a text value; null or empty gives a zero-length value (universal matching in a query).</summary>
        internal DicomDataset Add(DicomTag tag, string value)
        {
            return Add(DicomElement.FromString(tag, value));
        }

        internal DicomDataset Add(DicomTag tag, ushort value)
        {
            return Add(new DicomElement(tag, "US", new IO.Buffer.MemoryByteBuffer(BitConverter.GetBytes(value))));
        }

        internal DicomDataset Add(DicomTag tag, uint value)
        {
            return Add(new DicomElement(tag, "UL", new IO.Buffer.MemoryByteBuffer(BitConverter.GetBytes(value))));
        }

        /// <summary>The sequence itself, or the n-th value of the element; throws when it is absent.</summary>
        public T Get<T>(DicomTag tag, int n)
        {
            if (!_items.TryGetValue(tag, out DicomItem item))
                throw new DicomException("Tag " + tag + " not found in dataset");
            if (item is T whole)
                return whole;
            object[] values = item is DicomElement element ? element.Values : new object[0];
            if (n < 0 || n >= values.Length)
                throw new DicomException("Tag " + tag + " has no value " + n);
            return ConvertValue<T>(values[n]);
        }

        /// <summary>The element's values, the sequence alone, or null when the tag is absent.</summary>
        internal object[] Values(DicomTag tag)
        {
            if (!_items.TryGetValue(tag, out DicomItem item))
                return null;
            return item is DicomElement element ? element.Values : new object[] { item };
        }

        /// <summary>
        /// A value as the type asked for: text through the invariant culture, DA values (PS3.5 6.2,
        /// "yyyyMMdd") as dates, numbers through the invariant culture.
        /// </summary>
        internal static T ConvertValue<T>(object value)
        {
            if (value is T typed)
                return typed;
            if (typeof(T) == typeof(string))
                return (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(DateTime))
                return (T)(object)DateTime.ParseExact((string)value, "yyyyMMdd", CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>The first value of the element, or the default when it is absent or empty.</summary>
        public T Get<T>(DicomTag tag, T defaultValue)
        {
            if (!_items.TryGetValue(tag, out DicomItem item))
                return defaultValue;
            if (item is DicomElement element && element.Values.Length == 0)
                return defaultValue;
            return Get<T>(tag, 0);
        }
    }
}
