/*
 * Code-behind for a WPF toolbar control with a main caption bar above a lower row, which holds
 * either a stack (image-navigation) bar or an ECG bar, and ReplaceStackBar switches between them.
 * A host object in axRadStackToolbar receives tool modes, drag requests, tool-menu requests and
 * sizes the user picks. A StackToolbarViewModel in DataContext holds captions, navigation text and
 * button enabled states, and raises StackCommandEvent back into the view. Most public setters that
 * are called from another thread re-queue themselves onto the dispatcher captured at construction.
 * Bar sizes are kept in static fields, so every instance shares them, and each instance reapplies
 * them when it loads.
 */
using Rad.DotNetCtrls.Message;
using Rad.DotNetCtrls.ViewModel;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Point = System.Windows.Point;

namespace Rad.DotNetCtrls.View
{
    /// <summary>
    /// Interaction logic for StackToolbarView.xaml
    /// </summary>
    [ComVisibleAttribute(false)]
    public partial class StackToolbarView : UserControl
    {
        /// <summary>
        /// Names the bar a size change targets. UpdateToolBarSize, UpdateCaptionandNavigationText
        /// and the context-menu handlers switch on it, and UpdateToolBarSize turns it into the text
        /// it passes to the host.
        /// </summary>
        public enum ToolBarName
        {
            TBN_MainBar,
            TBN_StackBar,
            TBN_ECGToolBar
        }

        /// <summary>
        /// Dispatcher of the thread that built the control. Each marshalling setter compares it
        /// with the caller's thread and, when they differ, re-posts itself through BeginInvoke.
        /// That call returns before the change is applied, and calls posted at the same priority
        /// run in the order they were queued.
        /// </summary>
        private readonly Dispatcher _Dispatcher;

        /// <summary>
        /// Scratch image that SetBitmap fills with the bitmap it loaded last. Callers copy its
        /// Source onto the real button image straight after, so it always holds the most recent
        /// bitmap, not any particular button's.
        /// </summary>
        private Image StackBarImage;
        /// <summary>
        /// Number of images in the stack, set only by SetStackCount. SetImagePos uses it as the
        /// denominator of the navigation text, and DisplayStackControls uses it to decide whether
        /// the cine button stays.
        /// </summary>
        private long ImageCount;
        /// <summary>
        /// Set by the preview left-button-down handler. It is cleared when a command arrives or
        /// when the pointer leaves the pressed button, so one drag off a button opens the tool menu
        /// once and a plain click opens nothing.
        /// </summary>
        bool isLeftButtonDownPressed = false;
        /// <summary>
        /// Raised after a right-button release opens a size menu. MainToolBar_MouseMove consumes it
        /// on the next right-pressed move and skips starting a drag for that move.
        /// </summary>
        bool isRightButtonReleased = false;
        /// <summary>
        /// Raised by OnMenuSelect just before it resizes, so that only sizes picked from a menu are
        /// reported to the host. UpdateToolBarSize clears it when it sends the report.
        /// </summary>
        bool IsMenuSelect = false;
        /// <summary>
        /// Current size names of the three bars. Because they are static, a size picked in one
        /// instance is what every instance applies on Loaded and what OpenSizeMenu marks as
        /// current. The recognized names are Small, Medium, Large and Extra Large; any other text
        /// gets the 25 default height on load and leaves font sizes unchanged.
        /// </summary>
        private static string MainBarSizeName = "Small";
        private static string StackBarSizeName = "Small";
        private static string ECGBarSizeName = "Small";

        /// <summary>
        /// Toolbar whose Loaded or resize handler ran last. Each of those handlers reassigns it
        /// from sender before using it.
        /// </summary>
        private ToolBar toolBar = null;

        /// <summary>
        /// Gets or sets the hosting toolbar.
        /// </summary>
        public AxRadStackToolbar axRadStackToolbar
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StackToolbarView"/> class.
        /// </summary>
        public StackToolbarView()
        {
            // InitializeComponent creates the named XAML elements that every method below touches.
            // Dispatcher.CurrentDispatcher, read a few lines later, returns the dispatcher of the
            // constructing thread, which owns those elements, so the re-posting done by the public
            // setters targets the thread allowed to touch them.
            this.InitializeComponent();
            // Set the DataContext
            this.DataContext = new StackToolbarViewModel();
            // convert the DataContext into StackToolbarViewModel type variable (MVVM)
            (this.DataContext as StackToolbarViewModel).StackCommandEvent += RadiologyStackHeader_StackCommandEvent;
            //Creating a variable to hold the WPF thread, so that calls from other threads can be marshalled to it
            this._Dispatcher = Dispatcher.CurrentDispatcher;

            // add Loaded event
            this.Loaded += RadiologyStackHeader_Loaded;

            // Add SizeChanged event
            this.SizeChanged += RadiologyStackHeader_SizeChanged;
        }

        private void RadiologyStackHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs each time the control is loaded. It switches the hosting window's HwndTarget to
        /// software rendering, then replays the three saved size names through UpdateToolBarSize
        /// with the same mapping as OnMenuSelect (Small 25, Medium 35, Large 45, Extra Large 55).
        /// IsMenuSelect is normally false at this point, so the replays are not reported to the
        /// host. Any exception is swallowed, and the steps after it are skipped.
        /// </summary>
        private void RadiologyStackHeader_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // Changed the render mode to software only mode.
                HwndTarget hwndTarget = (PresentationSource.FromVisual(this).CompositionTarget as HwndTarget);
                if (hwndTarget != null)
                {
                    // The render mode belongs to the HwndTarget, so it applies to the whole window
                    // that hosts this control, not only to the toolbar.
                    hwndTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                }

                // load the main toolbar
                long toolbarHeight = 25;

                // An unrecognized name keeps the 25 assigned above, so the bar gets the Small
                // height while MainBarSizeName keeps the unrecognized text.
                switch(MainBarSizeName)
                {
                    case "Small":
                        toolbarHeight = 25;
                        break;
                    case "Medium":
                        toolbarHeight = 35;
                        break;
                    case "Large":
                        toolbarHeight = 45;
                        break;
                    case "Extra Large":
                        toolbarHeight = 55;
                        break;
                }

                // The main bar is sized first. Its total-height formula reads the current height
                // of a lower bar, and the stack and ECG cases that follow add the main bar height
                // that has just been updated.
                UpdateToolBarSize(toolbarHeight, StackToolbarView.ToolBarName.TBN_MainBar, MainBarSizeName);

                // load the stack bar side
                toolbarHeight = 25;

                switch (StackBarSizeName)
                {
                    case "Small":
                        toolbarHeight = 25;
                        break;
                    case "Medium":
                        toolbarHeight = 35;
                        break;
                    case "Large":
                        toolbarHeight = 45;
                        break;
                    case "Extra Large":
                        toolbarHeight = 55;
                        break;
                }

                UpdateToolBarSize(toolbarHeight, StackToolbarView.ToolBarName.TBN_StackBar, StackBarSizeName);

                // load the ECG bar
                toolbarHeight = 25;

                switch (ECGBarSizeName)
                {
                    case "Small":
                        toolbarHeight = 25;
                        break;
                    case "Medium":
                        toolbarHeight = 35;
                        break;
                    case "Large":
                        toolbarHeight = 45;
                        break;
                    case "Extra Large":
                        toolbarHeight = 55;
                        break;
                }

                UpdateToolBarSize(toolbarHeight, StackToolbarView.ToolBarName.TBN_ECGToolBar, ECGBarSizeName);

                (DataContext as StackToolbarViewModel).PageDownEnabled = true;
                (DataContext as StackToolbarViewModel).PageUpEnabled = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the Stack Bar/ Key Image Bar in the control.
        /// </summary>
        /// <param name="bReplace">The b replace.</param>
        public void ReplaceStackBar(long bReplace)
        {
            // Selects what occupies the lower row: 0 hides both lower bars, 1 shows the ECG bar, 2
            // shows the stack bar, and any other value changes nothing. Mode 0 keeps the control's
            // Height as it was. Modes 1 and 2 recompute Height as main bar plus the shown bar, for
            // example 25 + 35 = 60 for a Small main bar over a Medium ECG bar. Hidden, not
            // Collapsed, is used, so a hidden bar still takes up its layout space.
            try
            {
                // Off the owning thread, the call re-posts itself with the same argument and
                // returns at once. The else branch runs only on the owning thread, and the other
                // marshalling setters follow the same pattern.
                if (!this._Dispatcher.CheckAccess())
                {
                    this._Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.ReplaceStackBar(bReplace);
                    }));
                }
                else
                {
                    if (bReplace == 0)
                    {
                        StackToolBar.Visibility = Visibility.Hidden;
                        ECGToolBar.Visibility = Visibility.Hidden;
                    }
                    else if (bReplace == 1)
                    {
                        StackToolBar.Visibility = Visibility.Hidden;
                        ECGToolBar.Visibility = Visibility.Visible;
                        this.Height = MainToolBar.Height + ECGToolBar.Height;
                    }
                    else if (bReplace == 2)
                    {
                        StackToolBar.Visibility = Visibility.Visible;
                        ECGToolBar.Visibility = Visibility.Hidden;
                        this.Height = MainToolBar.Height + StackToolBar.Height;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Sets the caption.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetCaption(string value)
        {
            try
            {
                // Stores the caption in the view model's StackCaption rather than on txtCaption
                // directly. When called from another thread, it takes effect only once the
                // dispatcher runs the queued call.
                if (!this._Dispatcher.CheckAccess())
                {
                    this._Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SetCaption(value);
                    }));
                }
                else
                {
                    (DataContext as StackToolbarViewModel).StackCaption = value;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the stack count.
        /// </summary>
        /// <param name="count">The count.</param>
        public void SetStackCount(long count)
        {
            try
            {
                // Records the image count, then shows or hides the series-layout and up/down
                // buttons to match it. Because every setter queues through the same dispatcher, a
                // count posted before a DisplayStackControls call is applied before that call
                // reads ImageCount.
                if (!this._Dispatcher.CheckAccess())
                {
                    this._Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SetStackCount(count);
                    }));
                }
                else
                {
                    ImageCount = count;
                    HideCaptionBarButton(ImageCount);
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetEcgPageCount(long curPage, long pageCount)
        {
            try
            {
                // Entry point for other threads for ECG paging. It marshals to the owning thread,
                // and SetEcgPagePos then does the text and button work.
                if (!this._Dispatcher.CheckAccess())
                {
                    this._Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SetEcgPageCount(curPage, pageCount);
                    }));
                }
                else
                {
                    SetEcgPagePos(curPage, pageCount);
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetEcgGridTypeChanged(long gridType)
        {
            try
            {
                // Reflects the grid state only in btnGrid's tooltip: 0 gives "Grid On" and any
                // other value gives "Grid Off". This matches SetToolTip, where the ECGGridOff
                // command also yields "Grid On"; the grid image is left untouched.
                if (!this._Dispatcher.CheckAccess())
                {
                    this._Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SetEcgGridTypeChanged(gridType);
                    }));
                }
                else
                {
                    if (gridType == 0)
                    {
                        this.btnGrid.ToolTip = "Grid On";
                    }
                    else
                    {
                        this.btnGrid.ToolTip = "Grid Off";
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void SetEcgFileTypeChanged(long fileType)
        {
            try
            {
                // 0 collapses the paging buttons and the page-number display. 1 collapses the grid
                // and fit-height buttons and retitles the two fit buttons. Other values change
                // nothing. Neither branch makes visible what the other collapsed, so a later call
                // with a different type does not bring back controls hidden earlier.
                if (!this._Dispatcher.CheckAccess())
                {
                    this._Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SetEcgFileTypeChanged(fileType);
                    }));
                }
                else
                {
                    if (fileType == 0)
                    {
                        btnFirstPage.Visibility = Visibility.Collapsed;
                        btnPrevPage.Visibility = Visibility.Collapsed;
                        btnNextPage.Visibility = Visibility.Collapsed;
                        btnLastPage.Visibility = Visibility.Collapsed;
                        ECGPageNumber.Visibility = Visibility.Collapsed;
                        ECGPageNumBorder.Visibility = Visibility.Collapsed;
                    }
                    else if (fileType ==1)
                    {
                        btnGrid.Visibility = Visibility.Collapsed;
                        btnFitHeight.Visibility = Visibility.Collapsed;
                        btnFitWidth.ToolTip = "Fit to Window Width";
                        btnCenterFill.ToolTip = "Fit One Full Page to Window";
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the grid color image.
        /// </summary>
        /// <param name="gridColor">The grid color.</param>
        public void SetEcgGridColorChanged(long gridColor)
        {
            try
            {
                // Loads the grid image for the color through SetBitmap, then copies it onto
                // GridImage. SetBitmap also calls SetToolTip, which has no case for the Grid
                // names, so tooltips stay as they are. A value outside the five colors skips
                // SetBitmap but still copies StackBarImage, so GridImage receives whichever bitmap
                // was loaded last.
                if (!this._Dispatcher.CheckAccess())
                {
                    this._Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.SetEcgGridColorChanged(gridColor);
                    }));
                }
                else
                {

                    switch (gridColor)
                    {
                        case (long)GridType.GT_RED:
                            SetBitmap("GridRed");
                            break;
                        case (long)GridType.GT_GREEN:
                            SetBitmap("GridGreen");
                            break;
                        case (long)GridType.GT_BLUE:
                            SetBitmap("GridBlue");
                            break;
                        case (long)GridType.GT_BLACK:
                            SetBitmap("GridBlack");
                            break;
                        case (long)GridType.GT_GREY:
                            SetBitmap("GridGrey");
                            break;
                    }

                    GridImage.Source = StackBarImage.Source;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Collapses the stack-bar buttons that do not apply to the given image type; unlisted
        /// types change nothing, and nothing here makes a button visible again. For ultrasound,
        /// visual field and video fundus, the cine button is collapsed only when ImageCount is 0 or
        /// 1. So with a count of 12, cine stays; if SetStackCount has not yet run, the initial 0
        /// collapses it.
        /// </summary>
        public void DisplayStackControls(long controlType)
        {
            {
                try
                {
                    if (!this._Dispatcher.CheckAccess())
                    {
                        this._Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.DisplayStackControls(controlType);
                        }));
                    }
                    else
                    {
                        switch (controlType)
                        {
                            // ECG waveforms collapse six stack buttons, leaving btnReport as the
                            // only one listed in UpdateToolBarSize's stack case that stays.
                            case (long)ImageType.ECG_WAVE:
                                btnCine.Visibility = Visibility.Collapsed;
                                btnCopyAttributes.Visibility = Visibility.Collapsed;
                                btnLink.Visibility = Visibility.Collapsed;
                                btnStack.Visibility = Visibility.Collapsed;
                                btnMark.Visibility = Visibility.Collapsed;
                                btnUpdate.Visibility = Visibility.Collapsed;
                                break;
                            case (long)ImageType.ECHO_CARD:
                                btnMark.Visibility = Visibility.Collapsed;
                                break;
                            case (long)ImageType.OCULAR_PHOTO:
                                btnCine.Visibility = Visibility.Collapsed;
                                btnStack.Visibility = Visibility.Collapsed;
                                btnMark.Visibility = Visibility.Collapsed;
                                btnUpdate.Visibility = Visibility.Collapsed;
                                break;
                            case (long)ImageType.ULTRA_SOUND:
                                if (ImageCount <= 1)
                                {
                                    btnCine.Visibility = Visibility.Collapsed;
                                }
                                btnMark.Visibility = Visibility.Collapsed;
                                break;
                            case (long)ImageType.VISUAL_FIELD:
                                if (ImageCount <= 1)
                                {
                                    btnCine.Visibility = Visibility.Collapsed;
                                }
                                btnLink.Visibility = Visibility.Collapsed;
                                btnMark.Visibility = Visibility.Collapsed;
                                btnUpdate.Visibility = Visibility.Collapsed;
                                break;
                            case (long)ImageType.VIDEO_FUNDUS_BASE:
                                if (ImageCount <= 1)
                                {
                                    btnCine.Visibility = Visibility.Collapsed;
                                }
                                break;
                            default:
                                break;
                        }

                    }

                }
                catch (Exception)
                { 
                }
            }
        }
        /// <summary>
        /// Swaps a button's icon by loading the bitmap named after the matching command and copying
        /// it onto that button's image. SetBitmap also updates the tooltip for cine, link, mark and
        /// update, while Report and the layouts get an image but no tooltip change. Unlike the
        /// public setters, it neither marshals nor catches, so it must be called on the owning
        /// thread. Both layout IDs target SeriesLayoutImage, and unknown IDs do nothing.
        /// </summary>
        public void SwapButton(long buttonID)
        {
            switch (buttonID)
            {
                case (long)StackToolbarButtonID.SB_CINE_ON:
                    SetBitmap(StackToolbarCommand.CineStart.ToString());
                    CineImage.Source = StackBarImage.Source;
                    break;
                case (long)StackToolbarButtonID.SB_CINE_OFF:
                    SetBitmap(StackToolbarCommand.CineStop.ToString());
                    CineImage.Source = StackBarImage.Source;
                    break;
                case (long)StackToolbarButtonID.SB_LINK_ON:
                    SetBitmap(StackToolbarCommand.Link.ToString());
                    LinkImage.Source = StackBarImage.Source;
                    break;
                case (long)StackToolbarButtonID.SB_LINK_OFF:
                    SetBitmap(StackToolbarCommand.Unlink.ToString());
                    LinkImage.Source = StackBarImage.Source;
                    break;
                case (long)StackToolbarButtonID.SB_MARK_ON:
                    SetBitmap(StackToolbarCommand.Mark.ToString());
                    MarkImage.Source = StackBarImage.Source;
                    break;
                case (long)StackToolbarButtonID.SB_MARK_OFF:
                    SetBitmap(StackToolbarCommand.UnMark.ToString());
                    MarkImage.Source = StackBarImage.Source;
                    break;
                case (long)StackToolbarButtonID.SB_UPDATE_ON:
                    SetBitmap(StackToolbarCommand.UpdateOn.ToString());
                    UpdateImage.Source = StackBarImage.Source;
                    break;
                case (long)StackToolbarButtonID.SB_UPDATE_OFF:
                    SetBitmap(StackToolbarCommand.UpdateOff.ToString());
                    UpdateImage.Source = StackBarImage.Source;
                    break;
                case (long)StackToolbarButtonID.SB_REPORT:
                    SetBitmap(StackToolbarCommand.Report.ToString());
                    ReportImage.Source = StackBarImage.Source;
                    break;
                case (long)StackToolbarButtonID.SB_SERIES_LAYOUT:
                    SetBitmap(StackToolbarCommand.SeriesLayout.ToString());
                    SeriesLayoutImage.Source = StackBarImage.Source;
                    break;
                case (long)StackToolbarButtonID.SB_FULLSCREEN_LAYOUT:
                    SetBitmap(StackToolbarCommand.FullScreenLayout.ToString());
                    SeriesLayoutImage.Source = StackBarImage.Source;
                    break;
                default:
                    break;

            }

        }


        public void SetEcgPagePos(long curPage, long pageCount)
        {
            try
            {
                // Writes the ECG position as "I: cur / count" and enables the paging buttons by
                // position. The single-page check comes first, so 1 of 1 disables all four; 1 of 5
                // enables only Next and Last, 5 of 5 only First and Previous, and 3 of 5 all four.
                // Values are not range-checked: 0 of 5 falls into the all-enabled branch. This
                // method does not marshal; SetEcgPageCount is the marshalled route.
                string navText = string.Format("I: {0} / {1}", curPage, pageCount);

                (DataContext as StackToolbarViewModel).EcgPageNumberText = navText;

                if (pageCount == 1)
                {
                    (DataContext as StackToolbarViewModel).FirstPageEnabled = false;
                    (DataContext as StackToolbarViewModel).LastPageEnabled = false;
                    (DataContext as StackToolbarViewModel).PreviousPageEnabled = false;
                    (DataContext as StackToolbarViewModel).NextPageEnabled = false;
                }
                else if (curPage == 1)
                {
                    (DataContext as StackToolbarViewModel).FirstPageEnabled = false;
                    (DataContext as StackToolbarViewModel).LastPageEnabled = true;
                    (DataContext as StackToolbarViewModel).PreviousPageEnabled = false;
                    (DataContext as StackToolbarViewModel).NextPageEnabled = true;
                }
                else if (curPage == pageCount)
                {
                    (DataContext as StackToolbarViewModel).FirstPageEnabled = true;
                    (DataContext as StackToolbarViewModel).LastPageEnabled = false;
                    (DataContext as StackToolbarViewModel).PreviousPageEnabled = true;
                    (DataContext as StackToolbarViewModel).NextPageEnabled = false;
                }
                else
                {
                    (DataContext as StackToolbarViewModel).FirstPageEnabled = true;
                    (DataContext as StackToolbarViewModel).LastPageEnabled = true;
                    (DataContext as StackToolbarViewModel).PreviousPageEnabled = true;
                    (DataContext as StackToolbarViewModel).NextPageEnabled = true;
                }

            }
            catch (Exception)
            {
            }
        }
        public void SetImagePos(long imagePos)
        {
            try
            {
                // Does nothing while the stack bar is hidden. It does not marshal, so a call from
                // another thread throws on this Visibility read, and the catch swallows it.
                if (StackToolBar.Visibility == Visibility.Hidden)
                {
                    return;
                }
                // The position is shown against ImageCount. With 10 images, position 1 enables
                // PageDown and disables PageUp, position 10 does the reverse, and any position in
                // between enables both. A count of 1 disables both buttons whatever the position.
                string navText = string.Format("I: {0} / {1}", imagePos, ImageCount);

                (DataContext as StackToolbarViewModel).NavigationText = navText;

                if (ImageCount == 1)
                {
                    (DataContext as StackToolbarViewModel).PageDownEnabled = false;
                    (DataContext as StackToolbarViewModel).PageUpEnabled = false;
                }
                else if (imagePos == 1)
                {
                    (DataContext as StackToolbarViewModel).PageDownEnabled = true;
                    (DataContext as StackToolbarViewModel).PageUpEnabled = false;
                }
                else if (imagePos == ImageCount)
                {
                    (DataContext as StackToolbarViewModel).PageDownEnabled = false;
                    (DataContext as StackToolbarViewModel).PageUpEnabled = true;
                }
                else
                {
                    (DataContext as StackToolbarViewModel).PageDownEnabled = true;
                    (DataContext as StackToolbarViewModel).PageUpEnabled = true;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Used to control the toolbar caption color.
        /// </summary>
        public void Focused(bool value)
        {
            try
            {
                if (!this._Dispatcher.CheckAccess())
                {
                    this._Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.Focused(value);
                    }));
                }
                else
                {
                    // True paints the main bar gray with white caption text; false paints it dark
                    // gray with black text. MainToolBar_MouseLeftButtonDown applies the same
                    // focused colors directly.
                    if (value)
                    {
                        MainToolBar.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                        txtCaption.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                    }
                    else
                    {
                        MainToolBar.Background = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);
                        txtCaption.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black);
                    }
                }
                // These calls force a layout pass at once instead of waiting for the dispatcher's
                // deferred layout.
                MainToolBar.UpdateLayout();
                txtCaption.UpdateLayout();
                this.UpdateLayout();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Handles the StackCommandEvent event of the RadiologyStackHeader control.
        /// </summary>
        /// <param name="command">The command.</param>
        private void RadiologyStackHeader_StackCommandEvent(StackToolbarCommand command)
        {
            // Clearing the drag flag here means a mouse move after a command has run cannot open
            // the tool menu. The two ECG grid commands go through SetToolTip, which flips
            // btnGrid's tooltip and then forwards the command to SetMode. Every other command goes
            // to SetMode directly.
            if (this.isLeftButtonDownPressed)
            {
                this.isLeftButtonDownPressed = false;
            }
            if (command.Equals(StackToolbarCommand.ECGGridOn) || command.Equals(StackToolbarCommand.ECGGridOff))
            {
                this.SetToolTip(command.ToString());
            }
            else
            {
                this.SetMode(command);
            }
        }

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Finds the OverflowGrid part of the ToolBar's template and collapses it, so the
            // overflow drop-down is hidden at load. If the template has no such part, nothing
            // changes.
            toolBar = sender as ToolBar;
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void ToolBar_Resize(object sender, RoutedEventArgs e)
        {
            // Re-checked on each resize, so the overflow part is shown exactly while
            // HasOverflowItems is true and hidden again once everything fits.
            toolBar = sender as ToolBar;
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                if (!toolBar.HasOverflowItems)
                {
                    overflowGrid.Visibility = Visibility.Collapsed;
                }
                else
                {
                    overflowGrid.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Gets the integer value of the item
        /// <example>
        /// StackToolbarCommand.Stack = 2228
        /// </example>
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private long GetToolId(Enum value)
        {
            // Turns a command into the numeric ID the host expects by parsing the text from
            // GetDescriptionFromEnumValue. An empty result gives -1. A non-numeric result, such as
            // a member name on a member with no EnumMember attribute, gives 0, because TryParse
            // writes 0 into toolId on failure and replaces the -1 set before it.
            string enumValue = GetDescriptionFromEnumValue(value);

            if (string.IsNullOrEmpty(enumValue))
            {
                return -1;
            }

            long toolId = -1;
            long.TryParse(enumValue, out toolId);

            return toolId;
        }

        /// <summary>
        /// Get the Description from the enum element .
        /// </summary>
        /// <example>
        ///     StackToolbarCommand.Stack = "2228"
        ///     
        ///     GetDescriptionFromEnumValue(StackToolbarCommand.Stack)
        ///     
        ///     Results => "2228"
        /// </example>
        /// <param name="value">The value.</param>
        private string GetDescriptionFromEnumValue(Enum value)
        {
            // Reflects on the enum field named by value.ToString() and returns its
            // EnumMemberAttribute.Value, or the member name when the attribute is absent. A value
            // that is not a single named member has no such field, so GetField returns null and
            // the chain throws.
            EnumMemberAttribute attribute = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(EnumMemberAttribute), false)
                .SingleOrDefault() as EnumMemberAttribute;
            return attribute == null ? value.ToString() : attribute.Value;
        }

        /// <summary>
        /// Sets the mode of the AX.
        /// </summary>
        /// <param name="documentCommand">The document command.</param>
        /// <returns></returns>
        private void SetMode(StackToolbarCommand documentCommand)
        {
            // Forwards a command to the host as its numeric tool ID. With no host attached, the
            // command is dropped, and any exception from the host is swallowed.
            try
            {
                // Change the execution of the AX Toolbar
                if (this.axRadStackToolbar == null)
                {
                    return;
                }
                this.axRadStackToolbar.SetStackMode(this.GetToolId(documentCommand));
            }
            catch (Exception)
            { }
        }

        private System.Windows.Controls.Image GetRadioIcon()
        {
            // Builds a fresh Image from the embedded ActiveMenuItemIcon resource on each call, for
            // OpenSizeMenu to place on the current size item. It returns null if building the
            // image throws.
            try
            {
                string resourcesImgPath = "pack://application:,,,/Rad.DotNetCtrls;component/Resources/ActiveMenuItemIcon.png";
                System.Uri resourcesUri = new System.Uri(resourcesImgPath, UriKind.RelativeOrAbsolute);
                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = new BitmapImage(resourcesUri);
                return image;
            }
            catch (Exception)
            { return null; }
        }

        private void OnToolBarContextMenuClick(object sender, RoutedEventArgs e)
        {
            // The clicked item's header text is the size name itself, and OnMenuSelect matches it
            // against the four known names. The three click handlers differ only in which bar they
            // pass.
            if (sender.GetType() == typeof(MenuItem))
            {
                string menuHeader = ((MenuItem)sender).Header.ToString();

                OnMenuSelect(menuHeader, ToolBarName.TBN_MainBar);
            }
        }

        private void OnStackBarContextMenuClick(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() == typeof(MenuItem))
            {
                string menuHeader = ((MenuItem)sender).Header.ToString();

                OnMenuSelect(menuHeader, ToolBarName.TBN_StackBar);
            }
        }

        private void OnECGToolBarContextMenuClick(object sender, RoutedEventArgs e)
        {
            if (sender.GetType() == typeof(MenuItem))
            {
                string menuHeader = ((MenuItem)sender).Header.ToString();

                OnMenuSelect(menuHeader, ToolBarName.TBN_ECGToolBar);
            }
        }

        /// <summary>
        /// Raising IsMenuSelect before resizing makes UpdateToolBarSize report the new sizes to the
        /// host. A header outside the four names leaves the flag raised, so the next
        /// UpdateToolBarSize call, whatever started it, reports and clears it.
        /// </summary>
        private void OnMenuSelect(string menuHeader, ToolBarName toolbarName)
        {
            IsMenuSelect = true;

            switch (menuHeader)
            {
                case "Small":
                    UpdateToolBarSize(25, toolbarName, menuHeader);
                    break;
                case "Medium":
                    UpdateToolBarSize(35, toolbarName, menuHeader);
                    break;
                case "Large":
                    UpdateToolBarSize(45, toolbarName, menuHeader);
                    break;
                case "Extra Large":
                    UpdateToolBarSize(55, toolbarName, menuHeader);
                    break;
            }
        }

        /// <summary>
        /// The bar's own height is set after the control's total height is computed, and each case
        /// reads the other bar's current height; the ECG bar sets the total only while the stack
        /// bar is not visible. Resizing the stack bar does not change the ECG bar, even though the
        /// two take turns in the same row.
        /// </summary>
        public void UpdateToolBarSize(long toolbarHeight, ToolBarName toolbarName, string sizeName)
        {

            // Example: with the stack bar visible at 35, choosing Large for the main bar sets
            // Height to 45 + 35 = 80, then MainToolBar.Height to 45, then the caption font to 15.
            switch (toolbarName)
            {
                case ToolBarName.TBN_MainBar:
                    // The visible lower bar decides the total. When the stack bar is not visible,
                    // the ECG height is added even if the ECG bar is hidden as well.
                    if (StackToolBar.Visibility == Visibility.Visible)
                    {
                        this.Height = toolbarHeight + StackToolBar.Height;
                    }
                    else
                    {
                        this.Height = toolbarHeight + ECGToolBar.Height;
                    }
                    MainToolBar.Height = toolbarHeight;
                    MainBarSizeName = sizeName;
                    UpdateCaptionandNavigationText(toolbarName, sizeName);
                    MainToolBar.UpdateLayout();
                    break;
                case ToolBarName.TBN_StackBar:
                    this.Height = toolbarHeight + MainToolBar.Height;
                    // Each button listed here gets the bar's height, so a button added to the
                    // stack bar follows the chosen size only once it is added to this list as
                    // well.
                    StackToolBar.Height = toolbarHeight;
                    CustomStackToolbar.Height = toolbarHeight;
                    btnCine.Height = toolbarHeight;
                    btnStack.Height = toolbarHeight;
                    btnLink.Height = toolbarHeight;
                    btnCopyAttributes.Height = toolbarHeight;
                    btnMark.Height = toolbarHeight;
                    btnUpdate.Height = toolbarHeight;
                    btnReport.Height = toolbarHeight;
                    StackBarSizeName = sizeName;
                    UpdateCaptionandNavigationText(toolbarName, sizeName);
                    StackToolBar.UpdateLayout();
                    break;
                case ToolBarName.TBN_ECGToolBar:
                    // A hidden ECG bar, as restored on Loaded, leaves the height to the visible stack bar.
                    if (StackToolBar.Visibility != Visibility.Visible)
                    {
                        this.Height = toolbarHeight + MainToolBar.Height;
                    }
                    // As for the stack bar, only the ECG buttons listed here follow the chosen
                    // height.
                    ECGToolBar.Height = toolbarHeight;
                    CustomECGToolbar.Height = toolbarHeight;
                    btnGrid.Height = toolbarHeight;
                    btnZoomIn.Height = toolbarHeight;
                    btnZoomOut.Height = toolbarHeight;
                    btnFitHeight.Height = toolbarHeight;
                    btnFitWidth.Height = toolbarHeight;
                    btnCenterFill.Height = toolbarHeight;
                    btnTopLeft.Height = toolbarHeight;
                    btnFirstPage.Height = toolbarHeight;
                    btnLastPage.Height = toolbarHeight;
                    btnPrevPage.Height = toolbarHeight;
                    btnNextPage.Height = toolbarHeight;
                    ECGBarSizeName = sizeName;
                    UpdateCaptionandNavigationText(toolbarName, sizeName);
                    ECGToolBar.UpdateLayout();
                    break;
            }

            // Only menu-driven changes reach the host. The report carries the main bar height, the
            // height of the visible lower bar (the ECG bar when the stack bar is not visible), the
            // bar name as text and the size name. For example, a Medium stack bar under a Small
            // main bar reports 25, 35, "ToolBarName.TBN_StackBar" and "Medium". Heights are
            // truncated to long.
            if (IsMenuSelect)
            {
                // Cleared before the report, so an exception thrown by the host does not leave a
                // report pending.
                IsMenuSelect = false;

                long lowerBarHeight = 0;

                if (StackToolBar.Visibility == Visibility.Visible)
                {
                    lowerBarHeight = (long)StackToolBar.Height;
                }
                else
                {
                    lowerBarHeight = (long)ECGToolBar.Height;
                }

                string toolbarType = null;

                switch(toolbarName)
                {
                    case ToolBarName.TBN_MainBar:
                        toolbarType = "ToolBarName.TBN_MainBar";
                        break;
                    case ToolBarName.TBN_StackBar:
                        toolbarType = "ToolBarName.TBN_StackBar";
                        break;
                    case ToolBarName.TBN_ECGToolBar:
                        toolbarType = "ToolBarName.TBN_ECGToolBar";
                        break;
                }

                if (axRadStackToolbar != null)
                {
                    axRadStackToolbar.UpdateToolbarSize((long)MainToolBar.Height, lowerBarHeight, toolbarType, sizeName);
                }

            }
        }

        public void UpdateCaptionandNavigationText(ToolBarName toolbarName, string sizeName)
        {
            // Font size rises by 2 for each 10-pixel height step: 25→11, 35→13, 45→15, 55→17. The
            // main bar scales the caption, the stack bar the navigation number, and the ECG bar
            // the page number. Unrecognized names keep the current font size. Called on its own,
            // it changes fonts but no heights.
            if (toolbarName == ToolBarName.TBN_MainBar)
            {
                switch (sizeName)
                {
                    case "Small":
                        txtCaption.FontSize = 11;
                        break;
                    case "Medium":
                        txtCaption.FontSize = 13;
                        break;
                    case "Large":
                        txtCaption.FontSize = 15;
                        break;
                    case "Extra Large":
                        txtCaption.FontSize = 17;
                        break;
                }
            }
            else if(toolbarName == ToolBarName.TBN_StackBar)
            {
                switch (sizeName)
                {
                    case "Small":
                        NavigationImageNumber.FontSize = 11;
                        break;
                    case "Medium":
                        NavigationImageNumber.FontSize = 13;
                        break;
                    case "Large":
                        NavigationImageNumber.FontSize = 15;
                        break;
                    case "Extra Large":
                        NavigationImageNumber.FontSize = 17;
                        break;
                }
            }
            else if (toolbarName == ToolBarName.TBN_ECGToolBar)
            {
                switch (sizeName)
                {
                    case "Small":
                        ECGPageNumber.FontSize = 11;
                        break;
                    case "Medium":
                        ECGPageNumber.FontSize = 13;
                        break;
                    case "Large":
                        ECGPageNumber.FontSize = 15;
                        break;
                    case "Extra Large":
                        ECGPageNumber.FontSize = 17;
                        break;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        { 
            // Splits the control's current rendered height evenly among the three bars, for
            // example 50 gives 25 each, then takes keyboard focus.
            StackToolBar.Height = ECGToolBar.Height = MainToolBar.Height = this.ActualHeight / 2;
            this.Focus();
        }

        private void txtCaption_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The full-caption popup opens only when IsBiggerThanTextBox finds the text cut off or
            // close to it; leaving the caption always closes the popup.
            if (IsBiggerThanTextBox())
            {
                CaptionPopup.IsOpen = true;
            }
        }
        private void txtCaption_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CaptionPopup.IsOpen = false;
        }

        public bool IsBiggerThanTextBox()
        {
            // Measures the caption text using the control's font family, style and stretch, with
            // txtCaption's weight and size. It returns true when the text is wider than the whole
            // control, or when it leaves under 10 pixels to spare inside txtCaption, negative
            // slack included. For example, a txtCaption 200 wide with text measuring 195 leaves 5
            // and returns true, while text measuring 150 leaves 50 and returns false.
            Typeface tf = new Typeface(this.FontFamily, this.FontStyle, txtCaption.FontWeight, this.FontStretch);
            FormattedText ft = new FormattedText(txtCaption.Text, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight,
               tf,
               txtCaption.FontSize, System.Windows.Media.Brushes.Black);
            if (ft.Width > this.ActualWidth)
            {
                return true;
            }
            var slack = txtCaption.ActualWidth - ft.Width;
            if (slack == 0 || slack < 10)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the bitmap.
        /// </summary>
        /// <param name="value">The value.</param>
        private void SetBitmap(string value)
        {
            // Updates the tooltip for the name first, then loads the image from GetImagePath into
            // a new Image kept in StackBarImage for the caller to copy. If the name has no path,
            // GetImagePath returns null and the Uri constructor throws. StackBarImage then keeps
            // the image loaded before, although the tooltip has already changed.
            try
            {
                this.SetToolTip(value);
                // UriKind.Absolute matches the full pack URIs that GetImagePath returns.
                BitmapImage bitmapImage = new BitmapImage(new Uri(this.GetImagePath(value), UriKind.Absolute));
                this.StackBarImage = new Image();
                this.StackBarImage.Source = bitmapImage;
            }
            catch (Exception exception)
            {
                exception.ToString();
            }
        }
        /// <summary>
        /// Gets the image path.
        /// </summary>
        /// <param name="itemValue">The item value.</param>
        /// <returns></returns>
        private string GetImagePath(string itemValue)
        {
            try
            {
                // Maps a state name to an embedded resource URI and returns null for unknown
                // names. Link/Unlink, UpdateOn/UpdateOff and SeriesLayout/FullScreenLayout each
                // map to the file named after the other member of the pair. The cine names map to
                // Play and Stop, and Mark, UnMark and the grid colors map to files of the same
                // name. These cases must stay in step with the command names SwapButton passes.
                switch (itemValue)
                {
                    case "CineStart":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/Play.png";
                    case "CineStop":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/Stop.png";
                    case "Link":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/Delink.png";
                    case "Unlink":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/Link.png";
                    case "Mark":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/Mark.png";
                    case "UnMark":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/UnMark.png";
                    case "UpdateOff":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/UpdateOn.png";
                    case "UpdateOn":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/UpdateOff.png";
                    case "FullScreenLayout":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/SeriesLayout.png";
                    case "SeriesLayout":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/FullScreenLayout.png";
                    case "GridRed":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/GridRed.png";
                    case "GridGreen":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/GridGreen.png";
                    case "GridBlue":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/GridBlue.png";
                    case "GridBlack":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/GridBlack.png";
                    case "GridGrey":
                        return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/GridGrey.png";
                    default:
                        return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the tool tip.
        /// </summary>
        /// <param name="itemValue">The item value.</param>
        private void SetToolTip(string itemValue)
        {
            try
            {
                // Keyed by the same state names as GetImagePath. For the two ECG grid commands, it
                // also sends the command to the host through SetMode, so
                // RadiologyStackHeader_StackCommandEvent relies on this call to carry those
                // commands out. The grid tooltip names the opposite state: ECGGridOn yields "Grid
                // Off". Names with no case here, such as the grid colors or Report, change
                // nothing.
                switch (itemValue)
                {
                    case nameof(StackToolbarCommand.ECGGridOn):
                        this.btnGrid.ToolTip = "Grid Off";
                        this.SetMode(StackToolbarCommand.ECGGridOn);
                        break;
                    case nameof(StackToolbarCommand.ECGGridOff):
                        this.btnGrid.ToolTip = "Grid On";
                        this.SetMode(StackToolbarCommand.ECGGridOff);
                        break;

                    case "CineStart":
                        this.btnCine.ToolTip = "Start Cine";
                        break;
                    case "CineStop":
                        this.btnCine.ToolTip = "Stop Cine";
                        break;
                    case "Link":
                        this.btnLink.ToolTip = "Link";
                        break;
                    case "Unlink":
                        this.btnLink.ToolTip = "UnLink";
                        break;
                    case "Mark":
                        this.btnMark.ToolTip = "Mark";
                        break;
                    case "UnMark":
                        this.btnMark.ToolTip = "Un-Mark";
                        break;
                    case "UpdateOff":
                        this.btnUpdate.ToolTip = "Update On";
                        break;
                    case "UpdateOn":
                        this.btnUpdate.ToolTip = "Update Off";
                        break;
                }
            }
            catch (Exception)
            {

            }
        }
        private void HideCaptionBarButton(long imageCount)
        {
            try
            {
                // set the view according to the number of images
                if (imageCount <= 1)
                {
                    btnSeriesLayout.Visibility = Visibility.Collapsed;
                    btnUp.Visibility = Visibility.Hidden;
                    btnDown.Visibility = Visibility.Hidden;
                }
                else
                {
                    btnSeriesLayout.Visibility = Visibility.Visible;
                    btnUp.Visibility = Visibility.Visible;
                    btnDown.Visibility = Visibility.Visible;
                }
            }
            catch (Exception)
            { }
        }

        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A Button marks its own left-button-down as handled, so the tunneling preview event
            // is used to arm the drag gesture. The PreviewMouseMove handlers below check this flag
            // before testing whether the pointer has left the button.
            this.isLeftButtonDownPressed = true;
        }

        #region Tool Menu Drag And Drop

        /// <summary>
        /// Retrieves the position of the mouse cusor on the screen
        /// </summary>
        /// <returns></returns>
        public Point GetMousePosition()
        {
            // Reads the cursor position in screen coordinates through Windows Forms, without
            // needing a WPF input event. Callers compare it with the screen point from
            // GetControlLocation.
            System.Drawing.Point p = System.Windows.Forms.Control.MousePosition;

            return new Point(p.X, p.Y);
        }

        private Point GetControlLocation(System.Windows.Controls.ContentControl element)
        {
            // Converts the element's top-left corner to screen coordinates. PointToScreen throws
            // when the element is not connected to a presentation source, and the callers catch
            // that.
            System.Windows.Point CntrlPoint = element.PointToScreen(new Point(0, 0));
            return new Point(CntrlPoint.X, CntrlPoint.Y);
        }

        /// <summary>
        /// Returns true once the cursor is outside the button's screen rectangle, with every edge
        /// test shifted 2 pixels toward the top-left. For a button spanning x 100 to 140, the
        /// cursor counts as inside for 98 &lt; x &lt; 138. On leaving, it clears
        /// isLeftButtonDownPressed, so one press opens the tool menu at most once. Errors give
        /// false.
        /// </summary>
        private bool IsButtonCrossedEndRegion(System.Windows.Controls.Button button)
        {
            try
            {
                Point CntrlLocation = this.GetControlLocation(button);
                Point CntrlPoint = new Point(CntrlLocation.X + button.ActualWidth, CntrlLocation.Y + button.ActualHeight);

                Point pt = GetMousePosition();

                bool isInside = true;

                if ((CntrlPoint.X - 2) <= pt.X || (CntrlPoint.Y - 2) <= pt.Y ||
                    (CntrlLocation.X - 2) >= pt.X || (CntrlLocation.Y - 2) >= pt.Y)
                {
                    isInside = false;
                }

                if (!isInside)
                {
                    this.isLeftButtonDownPressed = false;
                    return true;
                }

            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Same shifted rectangle test as IsButtonCrossedEndRegion, applied to a user control,
        /// without touching the drag flag.
        /// </summary>
        private bool IsUserControlCrossedEndRegion(System.Windows.Controls.UserControl usercontrol)
        {
            try
            {
                Point CntrlLocation = this.GetControlLocation(usercontrol);
                Point CntrlPoint = new Point(CntrlLocation.X + usercontrol.ActualWidth, CntrlLocation.Y + usercontrol.ActualHeight);

                Point pt = GetMousePosition();

                bool isInside = true;

                if ((CntrlPoint.X - 2) <= pt.X || (CntrlPoint.Y - 2) <= pt.Y ||
                    (CntrlLocation.X - 2) >= pt.X || (CntrlLocation.Y - 2) >= pt.Y)
                {
                    isInside = false;
                }

                if (!isInside)
                {
                    return true;
                }

            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// North must be the larger Y and South the smaller, and all bounds are exclusive. When
        /// West is less than East, X must lie between them. Otherwise the X range wraps around:
        /// West 350 and East 10 accept X 5 or 355 but not 180.
        /// </summary>
        private bool PointInRectangle(System.Windows.Point pt, double North, double East, double South, double West)
        {
            if (West < East)
                return pt.X < East && pt.X > West && pt.Y < North && pt.Y > South;
            else
                return (pt.X < East || pt.X > West) && pt.Y < North && pt.Y > South;
        }

        private void DisplayToolMenu(long buttonID)
        {
            // Asks the host to show the tool menu for a numeric ID from GetToolId. The host is
            // used without a check here, so axRadStackToolbar must be set before any drag gesture.
            this.axRadStackToolbar.DisplayToolMenu(buttonID);
        }

        private bool OpenSizeMenu(object sender)
        {
            // Opens the size context menu for the bar that was clicked, closing the caption popup
            // first for the main bar. It clears every item's icon, then puts the marker icon on
            // the item whose header equals that bar's saved size name. Returns true when the menu
            // opened, and false for an unrecognized sender or on an exception.
            try
            {
                ContextMenu cm = null;
                bool isMainBar = true;
                bool isECGBar = false;

                // Only a DockPanel sender is recognized, and it is identified by its XAML name.
                // The three menus come from the control's resources.
                if (sender.GetType() == typeof(System.Windows.Controls.DockPanel))
                {
                    System.Windows.Controls.DockPanel p = (System.Windows.Controls.DockPanel)sender;
                    if (p.Name == "MainToolBar")
                    {
                        if (CaptionPopup.IsOpen == true)
                        {
                            CaptionPopup.IsOpen = false;
                        }
                        cm = this.FindResource("RightClickContextMenuToolBar") as ContextMenu;
                    }
                    else if (p.Name == "StackToolBar")
                    {
                        cm = this.FindResource("RightClickContextMenuStackBar") as ContextMenu;
                        isMainBar = false;
                    }
                    else if (p.Name == "ECGToolBar")
                    {
                        cm = this.FindResource("RightClickContextMenuECGToolBar") as ContextMenu;
                        isMainBar = false;
                        isECGBar = true;
                    }
                }

                if (cm == null)
                {
                    return false;
                }

                cm.PlacementTarget = sender as System.Windows.Controls.UserControl;
                cm.IsOpen = true;

                MenuItem currentMenuItem = null;

                // The foreach casts every item to MenuItem, so these menus must contain only
                // MenuItems.
                foreach (MenuItem m in cm.Items)
                {
                    // Check the box checked
                    m.Icon = null;
                    // isMainBar and isECGBar together pick the saved name to compare: main when
                    // isMainBar is set, ECG when isECGBar is set, stack when neither is.
                    if (m.Header.Equals(MainBarSizeName) && isMainBar)
                    {
                        currentMenuItem = m;
                    }
                    else if (m.Header.Equals(StackBarSizeName) && !isMainBar && !isECGBar)
                    {
                        currentMenuItem = m;
                    }
                    else if (m.Header.Equals(ECGBarSizeName) && isECGBar)
                    {
                        currentMenuItem = m;
                    }
                }

                currentMenuItem.Icon = GetRadioIcon();

                return true;
            }
            catch (Exception)
            { }

            return false;
        }

        private void StackToolBar_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Raising the flag after opening the menu makes MainToolBar_MouseMove ignore its next
            // right-pressed move.
            OpenSizeMenu(sender);
            isRightButtonReleased = true;
        }

        private void ECGToolBar_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            OpenSizeMenu(sender);
            isRightButtonReleased = true;
        }

        /// <summary>
        /// Each stack button's move handler opens the tool menu for its own command once the
        /// pressed pointer leaves the button. The cine and update buttons always send the CineStart
        /// and UpdateOn IDs, whatever icon they currently show.
        /// </summary>
        private void btnStack_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isLeftButtonDownPressed && IsButtonCrossedEndRegion((System.Windows.Controls.Button)sender))
            {
                DisplayToolMenu(GetToolId(StackToolbarCommand.Stack));
            }
        }

        private void btnCine_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isLeftButtonDownPressed && IsButtonCrossedEndRegion((System.Windows.Controls.Button)sender))
            {
                DisplayToolMenu(GetToolId(StackToolbarCommand.CineStart));
            }
        }

        private void btnLink_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isLeftButtonDownPressed && IsButtonCrossedEndRegion((System.Windows.Controls.Button)sender))
            {
                DisplayToolMenu(GetToolId(StackToolbarCommand.Link));
            }
        }

        private void btnCopyAttributes_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isLeftButtonDownPressed && IsButtonCrossedEndRegion((System.Windows.Controls.Button)sender))
            {
                DisplayToolMenu(GetToolId(StackToolbarCommand.Copy));
            }
        }

        private void btnReport_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isLeftButtonDownPressed && IsButtonCrossedEndRegion((System.Windows.Controls.Button)sender))
            {
                DisplayToolMenu(GetToolId(StackToolbarCommand.Report));
            }
        }

        private void btnMark_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isLeftButtonDownPressed && IsButtonCrossedEndRegion((System.Windows.Controls.Button)sender))
            {
                DisplayToolMenu(GetToolId(StackToolbarCommand.Mark));
            }
        }

        private void btnUpdate_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isLeftButtonDownPressed && IsButtonCrossedEndRegion((System.Windows.Controls.Button)sender))
            {
                DisplayToolMenu(GetToolId(StackToolbarCommand.UpdateOn));
            }
        }

        #endregion // Tool Menu Drag And Drop

        #region Title Move

        /// <summary>
        /// Pressing the title bar paints the focused colors at once, as Focused(true) does, then
        /// asks the host to start a drag with argument 1. Any exception, including one from an
        /// unset host, is discarded.
        /// </summary>
        private void MainToolBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainToolBar.Background = new SolidColorBrush(System.Windows.Media.Colors.Gray);
                txtCaption.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                axRadStackToolbar.DragandDrop(1);
            }
            catch (Exception)
            { }
        }

        #endregion // Title Move

        #region View Largest Desktop

        /// <summary>
        /// Focusable is set before Focus because Focus does nothing on an element that cannot take
        /// focus. This runs on every move event over the control.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // keep the keyboard focus on the control while the mouse moves over it.
                this.Focusable = true;
                this.Focus();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Moving over the title with the right button held closes the caption popup and starts a
        /// host drag with argument 1. If a right-button release has just opened a size menu, the
        /// first such move only consumes that flag and returns without dragging.
        /// </summary>
        private void MainToolBar_MouseMove(object sender, MouseEventArgs e)
        {

            if (e.RightButton == MouseButtonState.Pressed)
            {
                if (isRightButtonReleased)
                {
                    isRightButtonReleased = false;
                    return;
                }

                if (CaptionPopup.IsOpen == true)
                {
                    CaptionPopup.IsOpen = false;
                }

                axRadStackToolbar.DragandDrop(1);
            }
        }

        #endregion // View Largest Desktop

    }
}
