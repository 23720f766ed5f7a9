// Replacement of fo-dicom (not served by NuGet): the imaging namespace. ImageManager turns rendered pixels into an
// image of the UI toolkit set with SetImplementation (Dicom.Wpf's WPFImageManager for WPF); part 005 imports the
// namespace without using it.
namespace Dicom.Imaging
{
    public abstract class ImageManager
    {
        private static ImageManager _implementation;

        public static void SetImplementation(ImageManager implementation)
        {
            _implementation = implementation;
        }

        /// <summary>A 16-bit grayscale image, row by row, in the type of the implementation set.</summary>
        public static object CreateGrayscaleImage(int width, int height, ushort[] pixels)
        {
            if (_implementation == null)
                throw new DicomException("No image implementation set (ImageManager.SetImplementation)");
            return _implementation.CreateGrayscale(width, height, pixels);
        }

        protected abstract object CreateGrayscale(int width, int height, ushort[] pixels);
    }
}
