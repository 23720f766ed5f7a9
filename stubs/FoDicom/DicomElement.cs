// Replacement of fo-dicom (not served by NuGet): a data element with its value bytes and their decoding (PS3.5 section 6.2).
using System;
using System.Linq;
using System.Text;
using Dicom.IO.Buffer;

namespace Dicom
{
    internal sealed class DicomElement : DicomItem
    {
        /// <summary>Values are written in ISO-IR 100 (Latin-1), which holds the default repertoire.</summary>
        internal static readonly Encoding Text = Encoding.GetEncoding(28591);

        private object[] _values;

        internal DicomElement(DicomTag tag, string vr, IByteBuffer buffer) : base(tag, vr)
        {
            Buffer = buffer;
        }

        internal IByteBuffer Buffer { get; }

        internal object[] Values
        {
            get { return _values ?? (_values = Decode()); }
        }

        private object[] Decode()
        {
            byte[] data = Buffer.Data;
            switch (VR)
            {
                case "US": return Numbers(data, 2, i => BitConverter.ToUInt16(data, i));
                case "SS": return Numbers(data, 2, i => BitConverter.ToInt16(data, i));
                case "UL": return Numbers(data, 4, i => BitConverter.ToUInt32(data, i));
                case "SL": return Numbers(data, 4, i => BitConverter.ToInt32(data, i));
                // FL and FD values stay as one raw byte array here, unlike fo-dicom, which decodes
                // them as float and double numbers; AT values likewise stay as raw bytes instead
                // of tags.
                case "OB": case "OW": case "OF": case "OD": case "OL": case "AT": case "FL": case "FD":
                    return new object[] { data };
            }
            string text = Text.GetString(data).TrimEnd(' ', '\0');
            if (text.Length == 0) return new object[0];
            if (VR == "LT" || VR == "ST" || VR == "UT" || VR == "UR") return new object[] { text };
            return text.Split('\\').Select(v => (object)v.Trim(' ', '\0')).ToArray();
        }

        private static object[] Numbers(byte[] data, int size, Func<int, object> read)
        {
            return Enumerable.Range(0, data.Length / size).Select(i => read(i * size)).ToArray();
        }

        /// <summary>A text value encoded and padded to even length (UI with NUL, others with space).</summary>
        internal static DicomElement FromString(DicomTag tag, string value)
        {
            string vr = tag.DictionaryVR;
            byte[] data = Text.GetBytes(value ?? string.Empty);
            if (data.Length % 2 == 1)
            {
                Array.Resize(ref data, data.Length + 1);
                data[data.Length - 1] = vr == "UI" ? (byte)0 : (byte)' ';
            }
            return new DicomElement(tag, vr, new MemoryByteBuffer(data));
        }
    }
}
