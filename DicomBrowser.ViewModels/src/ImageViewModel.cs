using Dicom;
using DicomLibrary;
using System.Windows.Media.Imaging;

namespace DicomBrowser.ViewModels
{
    /// <summary>
    /// What the browser tells of the image itself: its size, modality and series. Like PatientViewModel it raises no
    /// change events; ViewerViewModel raises its name when the image changes.
    /// </summary>
    public class ImageViewModel
    {
        private DicomImageHost _dicomImage;
        private BitmapSource _bitmapImage;

        /// <summary>Columns x rows of the image before rotation.</summary>
        public string Size
        {
            get
            {
                var bitmap = (_bitmapImage as TransformedBitmap)?.Source ?? _bitmapImage;
                return bitmap == null ? string.Empty : $"{bitmap.PixelWidth} x {bitmap.PixelHeight}";
            }
        }

        public string Modality => _dicomImage?.Dataset.GetSingleValueOrDefault(DicomTag.Modality, string.Empty);

        public string SeriesDescription => _dicomImage?.Dataset.GetSingleValueOrDefault(DicomTag.SeriesDescription, string.Empty);

        public void SetDicomImage(DicomImageHost dicomImage)
        {
            _dicomImage = dicomImage;
        }

        public void SetBitmapImage(BitmapSource bitmapImage)
        {
            _bitmapImage = bitmapImage;
        }
    }
}
