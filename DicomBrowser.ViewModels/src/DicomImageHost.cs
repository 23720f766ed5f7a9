using System;
using System.Linq;
using System.Windows.Media.Imaging;
using Dicom;
using Dicom.Imaging;

namespace DicomLibrary
{
    /// <summary>
    /// A DICOM image file: its data set and the first frame of its grayscale pixel data, spread from the lowest to
    /// the highest modality value over 16-bit gray.
    /// </summary>
    public class DicomImageHost
    {
        public DicomImageHost(string path)
        {
            Dataset = DicomFile.Open(path).Dataset;
            if (Dataset.GetSingleValueOrDefault(DicomTag.SamplesPerPixel, 1) != 1)
                throw new DicomException("Not a grayscale image: " + path);
            Width = Dataset.GetSingleValue<int>(DicomTag.Columns);
            Height = Dataset.GetSingleValue<int>(DicomTag.Rows);

            double[] values = ReadModalityValues();
            MinValue = values.Min();
            MaxValue = values.Max();
            double scale = MaxValue > MinValue ? 65535.0 / (MaxValue - MinValue) : 0.0;
            Pixels = values.Select(value => (ushort)Math.Round((value - MinValue) * scale)).ToArray();
        }

        public DicomDataset Dataset { get; }

        public int Width { get; }

        public int Height { get; }

        /// <summary>The modality value shown black before any LUT.</summary>
        public double MinValue { get; }

        /// <summary>The modality value shown white before any LUT.</summary>
        public double MaxValue { get; }

        /// <summary>16-bit gray pixels, row by row.</summary>
        public ushort[] Pixels { get; }

        /// <summary>The pixels as a frozen image of the implementation given to ImageManager.SetImplementation.</summary>
        public BitmapSource ToBitmapSource()
        {
            return (BitmapSource)ImageManager.CreateGrayscaleImage(Width, Height, Pixels);
        }

        /// <summary>
        /// The stored values of the first frame (PS3.5 8.1.1: 8 or 16 bits allocated, the stored bits ending at the
        /// high bit, two's complement when the pixel representation is 1) through the rescale (PS3.3 C.11.1.1.2).
        /// </summary>
        private double[] ReadModalityValues()
        {
            int bitsAllocated = Dataset.GetSingleValue<int>(DicomTag.BitsAllocated);
            int bitsStored = Dataset.GetSingleValueOrDefault(DicomTag.BitsStored, bitsAllocated);
            int highBit = Dataset.GetSingleValueOrDefault(DicomTag.HighBit, bitsStored - 1);
            bool signed = Dataset.GetSingleValueOrDefault(DicomTag.PixelRepresentation, 0) == 1;
            double slope = Dataset.GetSingleValueOrDefault(DicomTag.RescaleSlope, 1.0);
            double intercept = Dataset.GetSingleValueOrDefault(DicomTag.RescaleIntercept, 0.0);
            byte[] data = Dataset.GetSingleValue<byte[]>(DicomTag.PixelData);

            if (bitsAllocated != 8 && bitsAllocated != 16)
                throw new DicomException("Unsupported bits allocated: " + bitsAllocated);
            int count = Width * Height;
            if (data.Length < count * bitsAllocated / 8)
                throw new DicomException("Pixel data holds fewer than " + count + " pixels");

            var values = new double[count];
            for (int i = 0; i < count; i++)
            {
                int allocated = bitsAllocated == 8 ? data[i] : BitConverter.ToUInt16(data, i * 2);
                int stored = (allocated >> (highBit + 1 - bitsStored)) & ((1 << bitsStored) - 1);
                if (signed && stored >= 1 << (bitsStored - 1))
                    stored -= 1 << bitsStored;
                values[i] = stored * slope + intercept;
            }
            return values;
        }
    }
}
