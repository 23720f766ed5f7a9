// Replacement of fo-dicom (not served by NuGet): images as WPF bitmaps, frozen so that any thread may show them.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Dicom.Imaging
{
    public sealed class WPFImageManager : ImageManager
    {
        public static readonly WPFImageManager Instance = new WPFImageManager();

        private WPFImageManager()
        {
        }

        protected override object CreateGrayscale(int width, int height, ushort[] pixels)
        {
            BitmapSource bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Gray16, null, pixels, width * 2);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
