using DicomBrowser.ViewModels;
using System;
using System.Linq;
using System.Windows;

namespace DicomBrowser
{
    /// <summary>
    /// The browser's window: shows ViewerViewModel for the file named on the command line (DicomBrowser.exe FILE).
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly ViewerViewModel _viewModel;
        private bool _showingLevelWindow;

        public MainWindow()
        {
            InitializeComponent();
            _viewModel = new ViewerViewModel(Environment.GetCommandLineArgs().Skip(1).FirstOrDefault());
            _viewModel.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ViewerViewModel.LevelWindow))
                    Dispatcher.BeginInvoke(new Action(ShowLevelWindow));
            };
            DataContext = _viewModel;
            ShowLevelWindow();
        }

        // LevelWindow is a tuple, whose items bindings cannot reach: the sliders show and set it here.
        private void ShowLevelWindow()
        {
            _showingLevelWindow = true;
            (LevelSlider.Value, WindowSlider.Value) = _viewModel.LevelWindow;
            _showingLevelWindow = false;
        }

        private void LevelWindowChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_showingLevelWindow && _viewModel != null)
                _viewModel.LevelWindow = (LevelSlider.Value, WindowSlider.Value);
        }
    }
}
