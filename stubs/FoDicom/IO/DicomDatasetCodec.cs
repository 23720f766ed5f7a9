// Replacement of fo-dicom (not served by NuGet): reads and writes a data set in implicit or explicit VR little endian
// (PS3.5 sections 7.1 and 7.5); sequences are written with undefined lengths and read in either form.
using System.IO;
using System.Text;
using Dicom.IO.Buffer;

namespace Dicom.IO
{
    internal static class DicomDatasetCodec
    {
        private const uint UndefinedLength = 0xFFFFFFFF;

        /// <summary>VRs whose explicit form has two reserved bytes and a 32-bit length.</summary>
        private static bool HasLongLength(string vr)
        {
            return vr == "OB" || vr == "OD" || vr == "OF" || vr == "OL" || vr == "OV" || vr == "OW" || vr == "SQ" || vr == "UC" || vr == "UN" || vr == "UR" || vr == "UT";
        }

        internal static byte[] Encode(DicomDataset dataset, bool explicitVR)
        {
            MemoryStream stream = new MemoryStream();
            Write(new BinaryWriter(stream), dataset, explicitVR);
            return stream.ToArray();
        }

        private static void Write(BinaryWriter writer, DicomDataset dataset, bool explicitVR)
        {
            foreach (DicomItem item in dataset.Items)
            {
                writer.Write(item.Tag.Group);
                writer.Write(item.Tag.Element);
                uint length = item is DicomElement element ? (uint)element.Buffer.Data.Length : UndefinedLength;
                if (!explicitVR)
                {
                    writer.Write(length);
                }
                else if (HasLongLength(item.VR))
                {
                    writer.Write(Encoding.ASCII.GetBytes(item.VR));
                    writer.Write((ushort)0);
                    writer.Write(length);
                }
                else
                {
                    writer.Write(Encoding.ASCII.GetBytes(item.VR));
                    writer.Write((ushort)length);
                }
                if (item is DicomSequence sequence)
                {
                    foreach (DicomDataset itemDataset in sequence.Items)
                    {
                        WriteMarker(writer, DicomTag.Item, UndefinedLength);
                        Write(writer, itemDataset, explicitVR);
                        WriteMarker(writer, DicomTag.ItemDelimitationItem, 0);
                    }
                    WriteMarker(writer, DicomTag.SequenceDelimitationItem, 0);
                }
                else
                {
                    writer.Write(((DicomElement)item).Buffer.Data);
                }
            }
        }

        private static void WriteMarker(BinaryWriter writer, DicomTag tag, uint length)
        {
            writer.Write(tag.Group);
            writer.Write(tag.Element);
            writer.Write(length);
        }

        internal static DicomDataset Decode(byte[] data, bool explicitVR)
        {
            return Decode(data, 0, data.Length, explicitVR);
        }

        internal static DicomDataset Decode(byte[] data, int offset, int count, bool explicitVR)
        {
            try
            {
                return Read(new BinaryReader(new MemoryStream(data, offset, count)), count, explicitVR);
            }
            catch (EndOfStreamException e)
            {
                throw new DicomException("Dataset ends within an element", e);
            }
        }

        /// <summary>Reads elements up to the end position or an item delimitation item.</summary>
        private static DicomDataset Read(BinaryReader reader, long end, bool explicitVR)
        {
            DicomDataset dataset = new DicomDataset();
            while (reader.BaseStream.Position < end)
            {
                DicomTag tag = new DicomTag(reader.ReadUInt16(), reader.ReadUInt16());
                if (tag.Equals(DicomTag.ItemDelimitationItem))
                {
                    reader.ReadUInt32();
                    break;
                }
                string vr;
                uint length;
                if (explicitVR)
                {
                    vr = Encoding.ASCII.GetString(reader.ReadBytes(2));
                    if (HasLongLength(vr))
                    {
                        reader.ReadUInt16();
                        length = reader.ReadUInt32();
                    }
                    else
                    {
                        length = reader.ReadUInt16();
                    }
                }
                else
                {
                    vr = tag.DictionaryVR;
                    length = reader.ReadUInt32();
                    if (length == UndefinedLength)
                        vr = "SQ";
                }
                if (vr == "SQ")
                    dataset.Add(ReadSequence(reader, tag, length, explicitVR));
                else
                    dataset.Add(new DicomElement(tag, vr, new MemoryByteBuffer(ReadBytes(reader, length))));
            }
            return dataset;
        }

        private static DicomSequence ReadSequence(BinaryReader reader, DicomTag tag, uint length, bool explicitVR)
        {
            DicomSequence sequence = new DicomSequence(tag);
            long end = length == UndefinedLength ? long.MaxValue : reader.BaseStream.Position + length;
            while (reader.BaseStream.Position < end)
            {
                DicomTag itemTag = new DicomTag(reader.ReadUInt16(), reader.ReadUInt16());
                uint itemLength = reader.ReadUInt32();
                if (itemTag.Equals(DicomTag.SequenceDelimitationItem))
                    break;
                if (!itemTag.Equals(DicomTag.Item))
                    throw new DicomException("Expected an item in sequence " + tag + ", found " + itemTag);
                long itemEnd = itemLength == UndefinedLength ? long.MaxValue : reader.BaseStream.Position + itemLength;
                sequence.Items.Add(Read(reader, itemEnd, explicitVR));
            }
            return sequence;
        }

        private static byte[] ReadBytes(BinaryReader reader, uint length)
        {
            byte[] bytes = reader.ReadBytes((int)length);
            if (bytes.Length < length)
                throw new EndOfStreamException();
            return bytes;
        }
    }
}
