using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Voyance.ImageProcessing
{
    public static class ImageProcessor
    {
        /// <summary>
        /// A new (unfrozen) 16-bit gray image with each pixel of the 16-bit gray image mapped through the LUT; an image
        /// that belongs to the dispatcher's thread is read there.
        /// </summary>
        public static BitmapSource ApplyLUT(Dispatcher dispatcher, BitmapSource image, ushort[] lut)
        {
            int stride = image.PixelWidth * 2;
            var pixels = new ushort[image.PixelWidth * image.PixelHeight];
            if (image.CheckAccess())
                image.CopyPixels(pixels, stride, 0);
            else
                dispatcher.Invoke(() => image.CopyPixels(pixels, stride, 0));
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = lut[pixels[i]];
            return BitmapSource.Create(image.PixelWidth, image.PixelHeight, image.DpiX, image.DpiY, PixelFormats.Gray16, null, pixels, stride);
        }

        /// <summary>The share of the pixels of an 8-bit gray image at each of its 256 values.</summary>
        public static double[] CalculateHistogram(BitmapSource image)
        {
            var pixels = new byte[image.PixelWidth * image.PixelHeight];
            image.CopyPixels(pixels, image.PixelWidth, 0);
            var histogram = new double[256];
            foreach (byte pixel in pixels)
                histogram[pixel]++;
            for (int i = 0; i < histogram.Length; i++)
                histogram[i] /= pixels.Length;
            return histogram;
        }
    }
}
