/*
 * Drives a DICOM viewer: the constructor lists every .dcm file under the given file's folder, and
 * File, set at start and by the Left and Right keys, decodes the chosen file on a background task.
 * A decoded image is shown as is, then its own window, level and invert choose a LUT, and a
 * debounced worker applies that LUT to the raw pixels and computes histograms before and after it.
 * Rotate and reflect commands keep one matrix and rebuild the displayed bitmap from it. _loading
 * discards stale loads, and _processedImageLock keeps the worker and the commands from
 * interleaving their updates of the processed image.
 */
using DicomBrowser.ViewModels;
using DicomLibrary;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Voyance.Common.Utils;
using Voyance.ImageProcessing;
using Voyance.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dicom.Imaging;
using Voyance.Common;

namespace DicomBrowser.ViewModels
{
    public class ViewerViewModel : ViewModelBase
    {
        /// <summary>
        /// Search pattern for both the paging list in the constructor and the Folder setter's first
        /// file; both searches include subfolders.
        /// </summary>
        public const string DICOM_PATTERN = "*.dcm";

        private DicomImageHost _dicomImage;
        private string _file;
        // The file whose load is the latest; _file itself is only recorded after its load starts.
        private string _loading;
        private string _fileName;
        private int _fileNumber;
        private int _filesCount;
        private string _folder;
        private BitmapSource _image;
        private ImageViewModel _imageViewModel;
        private string _message;
        private string _nextFile;
        private PatientViewModel _patientViewModel;
        private string _prevFile;
        private readonly IList<string> _files;
        private double _window;
        private bool _invert;
        private double[] _originalHistogram;
        private double[] _histogram;
        private ushort[] _lut;
        private BitmapSource _processedImage;
        private readonly TaskDebounce<(BitmapSource, ushort[])> _windowLevel;
        /// <summary>
        /// Accumulated rotations and reflections; reset to identity whenever a new image is set.
        /// </summary>
        private Matrix _rotationAndReflection = Matrix.Identity;
        private double _level = 1.0;
        // The worker's LUT result and the rotate/reflect commands both replace the processed image.
        private readonly object _processedImageLock = new object();

        /// <summary>
        /// Every LutType value, as an array built once per view model.
        /// </summary>
        public IEnumerable<LutType> AllLutTypes { get; } = Enum.GetValues(typeof(LutType)).Cast<LutType>().ToArray();

        public ViewerViewModel(string fileName)
        {
            // With no file name only Message is set; the commands, file list and debounce stay
            // null.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                Message = "No file to display";
                return;
            }

            // Histogram and LUT work goes through a half-second debounce, so rapid window/level
            // changes don't each start a full pass. A failed pass is shown in the message.
            _windowLevel = new TaskDebounce<(BitmapSource, ushort[])>(TimeSpan.FromSeconds(0.5), UpdateHistograms, e => Message = "Error processing image: " + e.Message);

            // Selects the WPF image implementation for fo-dicom rendering before any file is
            // decoded below.
            Dicom.Imaging.ImageManager.SetImplementation(WPFImageManager.Instance);

            ButtonPressedCommand = new RelayCommand<Key>(KeyPressed);
            KeyPressedCommand = new RelayCommand<KeyEventArgs>(e => KeyPressed(e.Key));
            ReflectHorizontallyCommand = new RelayCommand(ReflectHorizontally);
            ReflectVerticallyCommand = new RelayCommand(ReflectVertically);
            RotateLeftCommand = new RelayCommand(RotateLeft);
            RotateRightCommand = new RelayCommand(RotateRight);

            PatientViewModel = new PatientViewModel();
            ImageViewModel = new ImageViewModel();

            string file = Path.GetFullPath(fileName);
            var folder = Path.GetDirectoryName(file);

            // The list fixes paging order and FileNumber; File finds a path in it by exact string
            // equality, so paths must match as Directory.GetFiles spells them.
            _files = Directory.GetFiles(folder, DICOM_PATTERN, SearchOption.AllDirectories).ToList();

            // Starts with the full range: window 1, level 0, before the loads below can set a file's own.
            var lut = GenerateLut(1,0,Invert);
            _window = lut.window;
            _level = lut.level;
            LUT = lut.lut;

            // Folder's setter loads the folder's first file; setting File right after replaces it
            // with the requested one, and _loading drops whichever load finishes for the earlier
            // file.
            Folder = folder;
            FilesCount = _files.Count;
            File = file;
        }

        /// <summary>
        /// Left and Right step through _files via the neighbours File recorded; at either end the
        /// neighbour is null and the key does nothing. Escape closes the main window.
        /// </summary>
        private void KeyPressed(Key key)
        {
            switch (key)
            {
                case Key.Left: if (_file != null && _prevFile != null) File = _prevFile; break;
                case Key.Right: if (_file != null && _nextFile != null) File = _nextFile; break;
                case Key.Escape: Application.Current.MainWindow?.Close(); break;
                default: return;
            }
        }

        public ImageViewModel ImageViewModel
        {
            get => _imageViewModel;
            set => Set(ref _imageViewModel, value);
        }

        public PatientViewModel PatientViewModel
        {
            get => _patientViewModel;
            set => Set(ref _patientViewModel, value);
        }

        public string Folder
        {
            get => _folder;
            set
            {
                Set(ref _folder, value);
                // Goes through the File setter, so choosing a folder starts loading its first
                // file, or clears the view when it holds none.
                File = Directory.GetFiles(value, DICOM_PATTERN, SearchOption.AllDirectories).FirstOrDefault();
            }
        }

        public string FileName
        {
            get => _fileName;
            set => Set(ref _fileName, value);
        }

        public int FilesCount
        {
            get => _filesCount;
            set => Set(ref _filesCount, value);
        }

        public int FileNumber
        {
            get => _fileNumber;
            set => Set(ref _fileNumber, value);
        }

        public string File
        {
            get => _file;
            private set
            {
                // File.Exists is false for null, so a folder with no files also reaches this
                // branch and message.
                if (!System.IO.File.Exists(value))
                {
                    Message = "File doesn't exist: " + value;
                    value = null;
                }
                // Recorded before the task starts, so any task still decoding an earlier file sees
                // a mismatch and discards its result.
                _loading = value;

                if (value != null)
                {
                    // With three files, index 2 gives FileNumber 3, no next file and _files[1] as
                    // previous. A path not in the list gives index -1, FileNumber 0 and the first
                    // file as next.
                    var index = _files.IndexOf(value);
                    FileNumber = index + 1;
                    FileName = Path.GetFileName(value);
                    Set(ref _nextFile, index >= (_files.Count-1) ? null : _files[index + 1], nameof(NextFile));
                    Set(ref _prevFile, index < 1 ? null : _files[index - 1], nameof(PrevFile));
                    // Set here, so only the load that is shown clears it.
                    Message = "Loading ...";
                    // Decoding and bitmap conversion run off the calling thread; the property
                    // setters below are called from the task.
                    Task.Run(() =>
                    {
                        try
                        {
                            DicomImageHost dicomImage = new DicomImageHost(value);

                            var image = dicomImage.ToBitmapSource();
                            // A load overtaken by a later file (the Folder setter's first file at
                            // start, or quick paging) leaves the later one on screen.
                            if (value != _loading) return;
                            // Image's setter resets rotation and schedules a pass with the current
                            // LUT before the file's own window and level are applied; the
                            // half-second debounce then covers the further schedules from Invert
                            // and LevelWindow.
                            Image = image;

                            // Set after Image, so patient and image details switch to the new file
                            // only once its bitmap is in place.
                            DicomImage = dicomImage;

                            var lutParameters = Utils.GetLutParameters(dicomImage);
                            var window = lutParameters.window;
                            var level = lutParameters.level;
                            // Through the setter, so the LUT takes the file's invert even when
                            // level and window stay the same.
                            Invert = lutParameters.invert;
                            // The tuple is (level, window), the reverse of GenerateLut's return
                            // order. If the file's values equal the current ones, nothing is
                            // rescheduled here.
                            LevelWindow = (level, window);

                            Message = null;
                        }
                        catch (Exception e)
                        {
                            // Errors from a superseded load are dropped so they don't overwrite
                            // the current file's view.
                            if (value != _loading) return;
                            Message = $"Error loading image {value}: {e.Message}";
                            Image = null;
                            DicomImage = null;
                        }
                    });
                }
                else
                {
                    // Backing fields are set directly so the Folder setter's search is not run
                    // again; the notifications are still raised.
                    Set(ref _folder, null, nameof(Folder));
                    Set(ref _nextFile, null, nameof(NextFile));
                    Set(ref _prevFile, null, nameof(PrevFile));
                    Image = null;
                    DicomImage = null;
                }

                // _file is written last, so by the time File reports the new path its neighbours
                // are already stored.
                Set(ref _file, value);
            }
        }

        public DicomImageHost DicomImage
        {
            get => _dicomImage;
            set
            {
                // The child view models keep the same instances, so their changes are announced
                // explicitly for bindings to re-read them.
                Set(ref _dicomImage, value);
                PatientViewModel.SetDicomImage(value);
                ImageViewModel.SetDicomImage(value);
                RaisePropertyChanged(nameof(PatientViewModel));
                RaisePropertyChanged(nameof(ImageViewModel));
            }
        }

        public BitmapSource Image
        {
            get => _image;
            set
            {
                Set(ref _image, value);
                // Shows the raw image at once; the worker later replaces it with the LUT result.
                ProcessedImage = value;
                RaisePropertyChanged(nameof(IsImageLoaded));
                RaisePropertyChanged(nameof(ImageViewModel));
                // A new image starts unrotated; the worker reapplies this matrix to each LUT
                // result.
                RotationAndReflection = Matrix.Identity;
                ScheduleProcessing();
            }
        }

        public BitmapSource ProcessedImage
        {
            get => _processedImage;
            set
            {
                Set(ref _processedImage, value);
                ImageViewModel.SetBitmapImage(value);
            }
        }

        public Matrix RotationAndReflection
        {
            get => _rotationAndReflection;
            set => Set(ref _rotationAndReflection, value);
        }

        public bool IsImageLoaded => _image != null;
        public string NextFile => _nextFile;
        public string PrevFile => _prevFile;

        public string Message
        {
            get => _message;
            set => Set(ref _message, value);
        }

        public bool Invert
        {
            get => _invert;
            set
            {
                // Set returns true only on a change, so re-setting the same value builds no LUT
                // and schedules nothing.
                if (Set(ref _invert, value))
                {
                    var lut = GenerateLut(_window, _level, value);
                    _window = lut.window;
                    _level = lut.level;
                    LUT = lut.lut;

                    ScheduleProcessing();
                }
            }
        }

        public double[] Histogram
        {
            get => _histogram;
            set => Set(ref _histogram, value);
        }

        public double[] OriginalHistogram
        {
            get => _originalHistogram;
            set => Set(ref _originalHistogram, value);
        }

        public ushort[] LUT
        {
            get => _lut;
            private set => Set(ref _lut, value);
        }

        public (double level, double window) LevelWindow
        {
            get => (_level, _window);
            set
            {
                var (newLevel, newWindow) = value;

                // Compares against stored values, which GenerateLut may have clamped: requesting
                // level 0.6, window 0.2 stores 0.4 for both, so asking for the same again still
                // rebuilds.
                if (_level != newLevel || _window != newWindow)
                {
                    var lut = GenerateLut(newWindow, newLevel, Invert);
                    _window = lut.window;
                    _level = lut.level;
                    LUT = lut.lut;
                }
                else
                {
                    return;
                }

                RaisePropertyChanged(nameof(LevelWindow));

                ScheduleProcessing();
            }
        }

        public LutType LUTType { get; set; }

        public ICommand ReflectHorizontallyCommand { get; }
        public ICommand ReflectVerticallyCommand { get; }
        public ICommand RotateLeftCommand { get; }
        public ICommand RotateRightCommand { get; }
        public ICommand KeyPressedCommand { get; }
        public ICommand ButtonPressedCommand { get; }

        private void ReflectHorizontally()
        {
            var matrix = RotationAndReflection;
            // Scale appends the flip after the accumulated transform while rotations are
            // prepended, so the matrix rotates first and flips last, and a horizontal flip mirrors
            // left to right on screen even after a rotation.
            matrix.Scale(-1.0, 1.0);
            RotationAndReflection = matrix;
            TransformImage(matrix);
        }

        private void ReflectVertically()
        {
            var matrix = RotationAndReflection;
            matrix.Scale(1.0, -1.0);
            RotationAndReflection = matrix;
            TransformImage(matrix);
        }

        private void RotateLeft()
        {
            var matrix = RotationAndReflection;
            // Prepending keeps every rotation ahead of the flips already in the matrix.
            matrix.RotatePrepend(-90.0);
            RotationAndReflection = matrix;
            TransformImage(matrix);
        }

        private void RotateRight()
        {
            var matrix = RotationAndReflection;
            matrix.RotatePrepend(90.0);
            RotationAndReflection = matrix;
            TransformImage(matrix);
        }

        /// <summary>
        /// Rebuilds from the untransformed source when the current bitmap is already transformed,
        /// so the whole matrix is applied once instead of stacking on earlier transforms.
        /// </summary>
        private void TransformImage(Matrix matrix)
        {
            lock (_processedImageLock)
            {
                var bitmap = ProcessedImage;
                if (bitmap != null)
                {
                    var transformed = bitmap as TransformedBitmap;
                    // Writes the field rather than the setter and raises the notification itself;
                    // the result is frozen so it can be used from the worker thread and the UI.
                    _processedImage =
                        new TransformedBitmap(transformed?.Source ?? bitmap, new MatrixTransform(matrix));
                    _processedImage.Freeze();
                    ImageViewModel.SetBitmapImage(_processedImage);
                    RaisePropertyChanged(nameof(ProcessedImage));
                }
            }
        }

        public static (double window, double level, ushort[] lut) GenerateLut(double window, double level, bool invert)
        {
            // Clamps both to 0..1, then forces window >= level: window 0.2 with level 0.6 becomes
            // 0.4 for both. Returns (window, level, lut).
            window = Math.Max(0.0, Math.Min(1.0, window));
            level = Math.Max(0.0, Math.Min(1.0, level));

            if (window < level)
            {
                window = level = (window + level) / 2.0;
            }

            if (window < level)
            {
                level = window;
            }

            if (level > window)
            {
                window = level;
            }

            return (window, level, Utils.GenerateLinearLut(window, level, invert));
        }

        private void ScheduleProcessing()
        {
            // Sends the raw image, not the processed one, so every LUT pass starts from the
            // original pixels.
            _windowLevel.Schedule(((BitmapSource)Image.ToFrozen(), LUT));
        }

        private Task LogError(Exception ex)
        {
            return Task.CompletedTask;
        }

        private Task UpdateHistograms((BitmapSource image, ushort[] lut) parameters)
        {
            return Task.Run(() =>
            {
                var bitmap = parameters.image;
                // A cleared image (missing or unreadable file) has nothing to process.
                if (bitmap == null) return;
                // ApplyLUT is given 16-bit grayscale, so other formats are converted first.
                if (bitmap.Format != PixelFormats.Gray16)
                {
                    bitmap =
                        new FormatConvertedBitmap(bitmap, PixelFormats.Gray16, null, 1.0);
                }

                var resampled = ImageProcessor.ApplyLUT(Application.Current.Dispatcher, bitmap, parameters.lut);
                resampled.Freeze();
                // Held across both steps so a rotate or reflect command can't slip in between
                // showing the unrotated LUT result and reapplying the current matrix.
                lock (_processedImageLock)
                {
                    ProcessedImage = resampled;

                    TransformImage(RotationAndReflection);
                }

                // Histograms come from 8-bit copies: one of the input pixels, one of the LUT
                // output.
                var gray8 = new FormatConvertedBitmap(bitmap, PixelFormats.Gray8, null, 1.0);
                OriginalHistogram = ImageProcessor.CalculateHistogram(gray8);

                var resampled8 = new FormatConvertedBitmap(resampled, PixelFormats.Gray8, null, 1.0);
                Histogram = ImageProcessor.CalculateHistogram(resampled8);
            });
        }
    }
}
