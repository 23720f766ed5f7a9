using System;
using Dicom;

namespace DicomLibrary
{
    public static class Utils
    {
        /// <summary>
        /// The image's first VOI window (PS3.3 C.11.2.1.2, linear) as its upper and lower bound on the 0..1 gray
        /// scale of ToBitmapSource, which GenerateLut takes as window and level; without a window the full range
        /// (1, 0). Invert is set for MONOCHROME1, whose lowest value is white.
        /// </summary>
        public static (double window, double level, bool invert) GetLutParameters(DicomImageHost image)
        {
            DicomDataset dataset = image.Dataset;
            bool invert = dataset.GetSingleValueOrDefault(DicomTag.PhotometricInterpretation, string.Empty) == "MONOCHROME1";
            double width = dataset.Get(DicomTag.WindowWidth, 0.0);
            double range = image.MaxValue - image.MinValue;
            if (width <= 0.0 || range <= 0.0)
                return (1.0, 0.0, invert);

            double center = dataset.Get(DicomTag.WindowCenter, 0.0);
            double lower = center - 0.5 - (width - 1.0) / 2.0;
            double upper = center - 0.5 + (width - 1.0) / 2.0;
            return ((upper - image.MinValue) / range, (lower - image.MinValue) / range, invert);
        }

        /// <summary>
        /// A LUT over the 16-bit gray values: black up to the level, white from the window on (both on the 0..1
        /// scale), linear between; equal bounds give a threshold. Invert swaps black and white.
        /// </summary>
        public static ushort[] GenerateLinearLut(double window, double level, bool invert)
        {
            var lut = new ushort[65536];
            double low = level * 65535.0;
            double high = window * 65535.0;
            for (int i = 0; i < lut.Length; i++)
            {
                double value = i <= low ? 0.0 : i >= high ? 1.0 : (i - low) / (high - low);
                lut[i] = (ushort)Math.Round((invert ? 1.0 - value : value) * 65535.0);
            }
            return lut;
        }
    }
}
