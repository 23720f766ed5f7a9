/*
 * Code-behind for a WPF toolbar that links a MainToolbarViewModel to a host object of type
 * AxRadMainToolbar. Commands from the view model are resolved and sent to the host through
 * SetMode; a split button's main click first becomes its last chosen sub-tool, and each command
 * becomes a numeric id read from its enum member's EnumMember value. Host events carry numeric ids
 * that ToEnum turns back into commands, which press, enable, show or highlight buttons, set the
 * view mode or resize the toolbar. Fields shared by both paths hold the state: ContextMenuName
 * picks the image and tooltip table, and the Last* fields remember sub-tool choices.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Media;
using Rad.DotNetCtrls.Common;
using Rad.DotNetCtrls.Message;
using System.Runtime.Serialization;
using System.Linq;
using Rad.DotNetCtrls.ViewModel;

namespace Rad.DotNetCtrls.View
{
    /// <summary>
    /// Interaction logic for MainToolbarView.xaml
    /// </summary>
    public partial class MainToolbarView
    {
        /// <summary>
        /// Scratch image built by SetBitmap; callers copy only its Source into a toolbar image. It
        /// stays null until the first successful SetBitmap, and it keeps its previous value when a
        /// later SetBitmap fails.
        /// </summary>
        private System.Windows.Controls.Image AnnotationImage;
        /// <summary>
        /// Split button last picked by SetFocus. If ContextMenuName matches no group there,
        /// SetFocus highlights this earlier value again.
        /// </summary>
        private Button TargetButton=null;
        /// <summary>
        /// Host object set by SetHostPtr. SetMode and ResizeToolBar call into it, so until it is
        /// set those calls throw and land in their empty catch blocks.
        /// </summary>
        public AxRadMainToolbar axRadMainToolbar { get; set; }
        /// <summary>
        /// Key that picks which group's table SetBitmap, GetImagePath, SetToolTip and SetFocus use.
        /// For example, the same key "Rectangle" gives a drawing image under "DrawingTool" and an
        /// area image under "AreaMeasurementTool". Command handlers, menu events and the
        /// right-click menu overwrite it. The Update*MenuProperties methods set it only for the
        /// span of their own SetBitmap call and then clear it.
        /// </summary>
        private string ContextMenuName = string.Empty;
        /// <summary>
        /// Position where the left button went down, relative to the root element; IsDragging
        /// compares later mouse positions with it.
        /// </summary>
        private Point DragStartPoint;
        /// <summary>
        /// True from the moment a press turns into a drag until the button is released or pressed
        /// again. While it is true, ChooseLayout and GridLayoutWindow document commands are
        /// ignored, so the drag does not also fire the layout command.
        /// </summary>
        private bool isLeftButtonDownPressed = false;
        /// <summary>
        /// Set after this toolbar sends a command to the host, in Radiology_DocumentCommandEvent
        /// and SetFocus. When a None press arrives while it is set, the current highlight is kept
        /// instead of cleared. RadiologyHeader_PressButtonEvent and PressButton clear it, so it
        /// covers at most one following press.
        /// </summary>
        private bool isRadiologyCommandEventTriggered = false;
        /// <summary>
        /// Last isPress value from PressEnableButton. While it is true,
        /// UpdateAnnotationMenuProperties skips its no-change early exit.
        /// </summary>
        private bool isPressed = false;
        /// <summary>
        /// Sub-tool last chosen in the hanging protocol group, written by SetFocus.
        /// GetAnnotationCommand returns it for the group's main button; None means no choice yet,
        /// so the group default is used. The measurement, area, drawing, annotation and scrapbook
        /// fields below work the same way.
        /// </summary>
        private MainToolbarCommand LastHangingProtocolCommand = MainToolbarCommand.None;
        private MainToolbarCommand LastMeasurementAnnotationCommand = MainToolbarCommand.None;
        private MainToolbarCommand LastAreaAnnotationCommand = MainToolbarCommand.None;
        private MainToolbarCommand LastDrawingAnnotationCommand = MainToolbarCommand.None;
        /// <summary>
        /// Also compared in UpdateAnnotationMenuProperties to detect a request that changes
        /// nothing.
        /// </summary>
        private MainToolbarCommand LastAnnotationCommand = MainToolbarCommand.None;
        private MainToolbarCommand LastScrapbookCommand = MainToolbarCommand.None;
        private MainToolbarCommand LastSessionAnnotation = MainToolbarCommand.None;
        /// <summary>
        /// Header text of the size last applied by ResizeToolBar; the right-click menu marks the
        /// item whose header equals it. It is empty until the first resize.
        /// </summary>
        private string ToolbarSizeName = string.Empty;
        /// <summary>
        /// View mode text from the host, compared with values such as "VIEWMODE_SCOUT". The Loaded
        /// handlers read it once and nothing reapplies it, so it must arrive before they run for
        /// their hiding to take effect. An empty or unknown mode hides nothing.
        /// </summary>
        private string ViewMode = string.Empty;
        /// <summary>
        /// Index 0 to 3 of the applied size, or -1 before any resize. UpdateToolbarSize compares
        /// the host's size with it to skip repeats, so a first request for any size from 0 to 3
        /// always resizes.
        /// </summary>
        private int ToolbarSizeValue = -1;
        /// <summary>
        /// Annotation button kept highlighted across resets. PressEnableButton sets it when an
        /// annotation id is pressed and RemoveFocus clears it. The press and menu paths reapply its
        /// border after they clear other highlights.
        /// </summary>
        private Button LastSessionAnnotationButton = null;

        /// <summary>
        /// Builds the XAML tree, creates the view model and subscribes to its three events.
        /// </summary>
        public MainToolbarView()
        {
            // Must run first so the named controls exist before any handler can touch them.
            InitializeComponent();
            // Every later cast of DataContext to MainToolbarViewModel assumes that an instance of
            // this type stays assigned.
            DataContext = new MainToolbarViewModel();
            ((MainToolbarViewModel)this.DataContext).DocumentCommandEvent += Radiology_DocumentCommandEvent;
            ((MainToolbarViewModel)this.DataContext).MenuCommandEvent += Radiology_MenuCommandEvent;
            ((MainToolbarViewModel)this.DataContext).PressButtonEvent += RadiologyHeader_PressButtonEvent;

            // ProcessRenderMode is process-wide in WPF, so this turns off hardware rendering for
            // every window in the process, not just this toolbar.
            System.Windows.Media.RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }
        /// <summary>
        /// Connects the host in the other direction: stores it for SetMode and size notifications
        /// and subscribes to its six events. Each call adds another set of subscriptions.
        /// </summary>
        public void SetHostPtr(AxRadMainToolbar externalToolBar)
        {
           axRadMainToolbar=externalToolBar;
           axRadMainToolbar.PressButtonEvent += External_PressButtonEventHandler;
           axRadMainToolbar.ViewModeEvent += External_ViewModeEventHandler;
           axRadMainToolbar.ToolbarSizeEvent += External_ToolbarSizeEvent;
           axRadMainToolbar.ShowButtonEvent += External_ShowButtonEvent;
           axRadMainToolbar.EnableButtonEvent += External_EnableButtonEvent;
           axRadMainToolbar.PressEnableButtonEvent += External_PressEnableButtonEvent;
        }

        /// <summary>
        /// The host event adapters below each forward to the matching private method and drop its
        /// bool result.
        /// </summary>
        private void External_ShowButtonEvent(long buttonId, bool isEnable)
        {
            ShowButton(buttonId, isEnable);
        }

        private void External_EnableButtonEvent(long buttonId, bool isEnable)
        {
            EnableButton(buttonId, isEnable);
        }

        private void External_PressEnableButtonEvent(long buttonId, bool isEnable, bool isPress)
        {
            PressEnableButton(buttonId, isEnable, isPress);
        }
        

        /// <summary>
        /// The host sends a size index; UpdateToolbarSize ignores it when it matches the size
        /// already applied.
        /// </summary>
        private void External_ToolbarSizeEvent(long size)
        {
            UpdateToolbarSize(size);
        }
        /// <summary>
        /// Handles a press requested by the host. The numeric id becomes a command through its
        /// EnumMember value. Split-button group ids are replaced by a sub-tool the highlight logic
        /// handles; for example, MeasurementAnnotation becomes LengthMeasurement and Annotation
        /// becomes SessionAnnotation.
        /// </summary>
        private void External_PressButtonEventHandler(long id,bool enable)
        {
            try
            {
                // ToEnum returns the enum default when no member matches, and throws if a member
                // it checks lacks an EnumMember attribute; the catch then treats the press as
                // None.
                MainToolbarCommand buttonCommand = ToEnum<MainToolbarCommand>(id.ToString());
                switch (buttonCommand)
                {
                    case MainToolbarCommand.MeasurementAnnotation:
                        {
                            buttonCommand = MainToolbarCommand.LengthMeasurement;
                            break;
                        }
                    case MainToolbarCommand.HangingProtocol:
                        {
                            buttonCommand = MainToolbarCommand.SelectHP;
                            break;
                        }
                    case MainToolbarCommand.AreaMeasurementAnnotation:
                        {
                            buttonCommand = MainToolbarCommand.RectangleAreaMeasurement;
                            break;
                        }
                    case MainToolbarCommand.DrawingAnnotation:
                        {
                            buttonCommand = MainToolbarCommand.Text;
                            break;
                        }
                    case MainToolbarCommand.Annotation:
                        {
                            buttonCommand = MainToolbarCommand.SessionAnnotation;
                            break;
                        }
                }

                // In scout mode the highlight and reset logic is skipped; the toggle-window update
                // below still runs.
                if (ViewMode.CompareTo("VIEWMODE_SCOUT") != 0)
                {
                    RadiologyHeader_PressButtonEvent(buttonCommand);
                }

                // enable decides whether the toggle window gets the highlight border or has it
                // reset. For example, (Scout, true) draws the border without making Scout the view
                // model's active button.
                if (buttonCommand == MainToolbarCommand.Manager || buttonCommand == MainToolbarCommand.Preview
                || buttonCommand == MainToolbarCommand.Scout || buttonCommand == MainToolbarCommand.Scrapbook)
                {
                    /// <summary>
                    /// Manager,Preview,Scout and Scrapbook should be kept highlighted on Toggle.
                    /// </summary>
                    PressButton(buttonCommand, enable);
                }
            }
            catch(Exception ex)
            {
                // Any failure resolves to a None press, which clears the current highlight unless
                // a command from this toolbar was just sent.
                RadiologyHeader_PressButtonEvent(MainToolbarCommand.None);
            }
        }

        private void External_ViewModeEventHandler(string viewmode)
        {
            ViewMode = viewmode;
        }
       
        /// <summary>
        /// Applies the visual result of a pressed command. For every command except the four toggle
        /// windows, all highlights are reset first. A single-tool button is then highlighted
        /// directly, while a grouped sub-tool goes through SetBitmap and SetFocus, which update the
        /// split button's image, remember the choice and highlight it. The remembered annotation
        /// button is highlighted again last, so the reset does not leave it cleared.
        /// </summary>
        private void RadiologyHeader_PressButtonEvent(MainToolbarCommand buttonCommand)
        {
            try
            {
                if (buttonCommand != MainToolbarCommand.Manager && buttonCommand != MainToolbarCommand.Preview
                    && buttonCommand != MainToolbarCommand.Scout && buttonCommand != MainToolbarCommand.Scrapbook)
                {
                    /// <summary>
                    /// Manager,Preview,Scout and Scrapbook should be kept highlighted on Toggle.
                    /// Hence doing reset only for other buttons.
                    /// </summary>
                    ((MainToolbarViewModel)this.DataContext).ResetButtonHighlight();
                }

                // Stays null for grouped tools, because SetFocus already highlights their split
                // button. It also stays null for None and for commands with no case.
                Button targetButton = null;
                switch (buttonCommand)
                {
                    case MainToolbarCommand.LengthMeasurement:
                        {
                            // Focusable is cleared before Focus(), so the call does not move
                            // keyboard focus; the visible mark is the border from HighlightButton.
                            LengthMeasurementButton.Focusable = false;
                            LengthMeasurementButton.Focus();
                            targetButton = LengthMeasurementButton;
                            break;
                        }
                    case MainToolbarCommand.AngleMeasurement:
                    case MainToolbarCommand.CobbAngleMeasurement:
                        {
                            // ContextMenuName must be set before SetBitmap and SetFocus, which
                            // both read it. For example, CobbAngleMeasurement loads the Cobb Angle
                            // image and tooltip, and SetFocus copies the image onto
                            // MeasurementAnnotationButton.
                            ContextMenuName = "MeasurementTool";
                            if (buttonCommand.CompareTo(MainToolbarCommand.AngleMeasurement) == 0)
                            {
                                SetBitmap("Angle");
                            }
                            else
                            {
                                SetBitmap("Cobb Angle");
                            }
                            SetFocus(buttonCommand);
                            break;
                        }
                    case MainToolbarCommand.RectangleAreaMeasurement:
                    case MainToolbarCommand.EllipseAreaMeasurement:
                    case MainToolbarCommand.FreeHandAreaMeasurement:
                        {
                            // Same pattern for area tools; because of this key, "Rectangle"
                            // resolves to the area image, not the drawing one.
                            ContextMenuName = "AreaMeasurementTool";
                            if (buttonCommand.CompareTo(MainToolbarCommand.RectangleAreaMeasurement) == 0)
                            {
                                SetBitmap("Rectangle");
                            }
                            else if (buttonCommand.CompareTo(MainToolbarCommand.EllipseAreaMeasurement) == 0)
                            {
                                SetBitmap("Ellipse");
                            }
                            else
                            {
                                SetBitmap("Free Hand");
                            }
                            SetFocus(buttonCommand);
                            break;
                        }
                    case MainToolbarCommand.EditAnnotation:
                        {
                            EditAnnotationButton.Focusable = false;
                            EditAnnotationButton.Focus();
                            targetButton = EditAnnotationButton;
                            break;
                        }
                    case MainToolbarCommand.Text:
                    case MainToolbarCommand.Line:
                    case MainToolbarCommand.Arrow:
                    case MainToolbarCommand.Rectangle:
                    case MainToolbarCommand.Ellipse:
                    case MainToolbarCommand.FreeHand:
                    case MainToolbarCommand.AutoNumber:
                        {
                            // The seven drawing sub-tools share DrawAnnotationButton; each maps to
                            // its own image key.
                            ContextMenuName = "DrawingTool";
                            if (buttonCommand.CompareTo(MainToolbarCommand.Text) == 0)
                            {
                                SetBitmap("Text");
                            }
                            else if (buttonCommand.CompareTo(MainToolbarCommand.Line) == 0)
                            {
                                SetBitmap("Line");
                            }
                            else if (buttonCommand.CompareTo(MainToolbarCommand.Arrow) == 0)
                            {
                                SetBitmap("Arrow");
                            }
                            else if (buttonCommand.CompareTo(MainToolbarCommand.Rectangle) == 0)
                            {
                                SetBitmap("Rectangle");
                            }
                            else if (buttonCommand.CompareTo(MainToolbarCommand.Ellipse) == 0)
                            {
                                SetBitmap("Ellipse");
                            }
                            else if (buttonCommand.CompareTo(MainToolbarCommand.FreeHand) == 0)
                            {
                                SetBitmap("Free Hand");
                            }
                            else
                            {
                                SetBitmap("Auto Number");
                            }
                            SetFocus(buttonCommand);
                            break;
                        }
                    case MainToolbarCommand.SessionAnnotation:
                    case MainToolbarCommand.StoredAnnotation:
                    case MainToolbarCommand.AllAnnotation:
                        {
                            // Session, stored and all annotations share the annotation button; the
                            // chosen one's image replaces SessionAnnotationImage's source.
                            ContextMenuName = "AnnotationTool";
                            if (buttonCommand.CompareTo(MainToolbarCommand.SessionAnnotation) == 0)
                            {
                                SetBitmap("ShowSessionAnnotations");
                            }
                            else if (buttonCommand.CompareTo(MainToolbarCommand.StoredAnnotation) == 0)
                            {
                                SetBitmap("ShowStoredAnnotations");
                            }
                            else
                            {
                                SetBitmap("ShowAllAnnotations");
                            }
                            SetFocus(buttonCommand);
                            break;
                        }
                    case MainToolbarCommand.AutoWindowLevel:
                        {
                            AutoWindowLevelButton.Focusable = false;
                            AutoWindowLevelButton.Focus();
                            targetButton = AutoWindowLevelButton;
                            break;
                        }
                    case MainToolbarCommand.WindowLevel:
                        {
                            WindowLevelButton.Focusable = false;
                            WindowLevelButton.Focus();
                            targetButton = WindowLevelButton;
                            break;
                        }
                    case MainToolbarCommand.Scale:
                        {
                            ScaleButton.Focusable = false;
                            ScaleButton.Focus();
                            targetButton = ScaleButton;
                            break;
                        }
                    case MainToolbarCommand.Invert:
                        {
                            InvertButton.Focusable = false;
                            InvertButton.Focus();
                            targetButton = InvertButton;
                            break;
                        }
                    case MainToolbarCommand.Sharpen:
                        {
                            SharpenButton.Focusable = false;
                            SharpenButton.Focus();
                            targetButton = SharpenButton;
                            break;
                        }
                    case MainToolbarCommand.Rotate:
                        {
                            RotateButton.Focusable = false;
                            RotateButton.Focus();
                            targetButton = RotateButton;
                            break;
                        }
                    case MainToolbarCommand.Flip:
                        {
                            FlipButton.Focusable = false;
                            FlipButton.Focus();
                            targetButton = FlipButton;
                            break;
                        }
                    // None clears the view model's current button and all highlights, but only
                    // when no command from this toolbar was just sent; otherwise the highlight
                    // stays.
                    case MainToolbarCommand.None:
                        {
                            if (isRadiologyCommandEventTriggered == false)
                            {
                                ((MainToolbarViewModel)this.DataContext).SetCurrentButton(null);
                                ((MainToolbarViewModel)this.DataContext).ResetButtonHighlight();
                            }
                            break;
                        }
                    default: break;
                }
                // Cleared after the switch, including when SetFocus just set it during this call,
                // so the flag affects at most the next None press.
                isRadiologyCommandEventTriggered = false;
                if (targetButton != null)
                {
                    HighlightButton(targetButton);
                }
                // Reapplied after the earlier reset so the pressed annotation button keeps its
                // border; the view model's active button is not changed by this step.
                if(LastSessionAnnotationButton != null)
                {
                    HighlightSessionAnnotationButton(LastSessionAnnotationButton);
                }
            }
            catch (Exception ex)
            {
                // Errors here are shown to the user, while most other handlers in this class
                // swallow them.
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Updates one of the toggle windows for a host press. Its only caller,
        /// External_PressButtonEventHandler, passes just Preview, Scout, Manager or Scrapbook.
        /// </summary>
        private void PressButton(MainToolbarCommand buttonCommand,bool enable)
        {
            try
            {
                // Replaced by the matching button. For any other command it stays a new button
                // that is not part of the toolbar.
                System.Windows.Controls.Button targetButton = new System.Windows.Controls.Button();
                switch (buttonCommand)
                {
                    case MainToolbarCommand.Preview:
                        {
                            targetButton = PreviewButton;
                            break;
                        }
                    case MainToolbarCommand.Scout:
                        {
                            targetButton = ScoutButton;
                            break;
                        }
                    case MainToolbarCommand.Manager:
                        {
                            targetButton = ManagerButton;
                            break;
                        }
                    case MainToolbarCommand.Scrapbook:
                        {
                            targetButton = ScrapbookButton;
                            break;
                        }
                    default:
                        break;
                }

                isRadiologyCommandEventTriggered = false;

                // enable true draws the border without calling SetActiveButton; false asks the
                // view model to reset this one window button.
                if (enable)
                {
                    HighlightButton(targetButton, false);
                }
                else
                {
                   ((MainToolbarViewModel)this.DataContext).ResetWindowButtonHighlight(targetButton);
                }
            }
            catch (Exception ex)
            {
               MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// In scout mode, removes the ToolBar template's overflow area and zeroes the margin of its
        /// main panel border, both found by their template part names; a part that is not found is
        /// skipped. ViewMode must already hold the scout value when Loaded fires.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
             if(ViewMode.CompareTo("VIEWMODE_SCOUT")==0)
             {
                System.Windows.Controls.ToolBar toolBar = sender as System.Windows.Controls.ToolBar;
                var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;

                if (overflowGrid != null)
                {
                    overflowGrid.Visibility = Visibility.Collapsed;
                }

                var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;

                if (mainPanelBorder != null)
                {
                    mainPanelBorder.Margin = new Thickness();
                }
             }
        }

        /// <summary>
        /// Sets the starting state when the control loads. The annotation button, its arrow and its
        /// three menu items start disabled until EnableButton turns them on through
        /// UpdateAnnotationMenuProperties, and CloseOpenExamButton also starts disabled. ViewMode
        /// then decides which controls to collapse.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AnnotationButton.IsEnabled = false;
                AnnotationArrow.IsEnabled = false;
                SessionAnnotations.IsEnabled = false;
                StoredAnnotations.IsEnabled = false;
                AllAnnotations.IsEnabled = false;
                CloseOpenExamButton.IsEnabled = false;


                // Patient mode collapses the choose-layout, TCE and MIRC browser buttons, and it
                // only disables the layout and hanging protocol arrows rather than hiding them.
                if (ViewMode.CompareTo("VIEWMODE_PATIENT") == 0)
                {
                    ChooseLayoutButton.Visibility = Visibility.Collapsed;
                    ChooseLayoutDownArrow.IsEnabled = false;
                    ChooseLayoutArrow.IsEnabled = false;
                    HangingProtocolArrow.IsEnabled = false;
                    TCEButton.Visibility = Visibility.Collapsed;
                    MIRCBrowserButton.Visibility = Visibility.Collapsed;
                }
                else if (ViewMode.CompareTo("VIEWMODE_BROWSER") == 0)
                {
                    // Browser mode hides the layout, monitor layout and hanging protocol controls
                    // plus the TCE and MIRC browser buttons; key mode below also hides the
                    // scrapbook controls.
                    SeriesLayoutButton.Visibility = Visibility.Collapsed;
                    ChooseLayoutArrow.Visibility = Visibility.Collapsed;
                    MonitorLayoutButton.Visibility = Visibility.Collapsed;
                    HangingProtocolButton.Visibility = Visibility.Collapsed;
                    HangingProtocolArrow.Visibility = Visibility.Collapsed;
                    TCEButton.Visibility = Visibility.Collapsed;
                    MIRCBrowserButton.Visibility = Visibility.Collapsed;
                }
                else if (ViewMode.CompareTo("VIEWMODE_KEY") == 0)
                {
                    SeriesLayoutButton.Visibility = Visibility.Collapsed;
                    ChooseLayoutArrow.Visibility = Visibility.Collapsed;
                    MonitorLayoutButton.Visibility = Visibility.Collapsed;
                    HangingProtocolButton.Visibility = Visibility.Collapsed;
                    HangingProtocolArrow.Visibility = Visibility.Collapsed;
                    ScrapbookButton.Visibility = Visibility.Collapsed;
                    ScrapbookArrow.Visibility = Visibility.Collapsed;
                    TCEButton.Visibility = Visibility.Collapsed;
                    MIRCBrowserButton.Visibility = Visibility.Collapsed;

                }
                else if (ViewMode.CompareTo("VIEWMODE_TEACHINGFILES") == 0)
                {
                    // Teaching-files mode hides the layout, hanging protocol and scrapbook
                    // controls but leaves the TCE and MIRC browser buttons visible.
                    SeriesLayoutButton.Visibility = Visibility.Collapsed;
                    ChooseLayoutArrow.Visibility = Visibility.Collapsed;
                    MonitorLayoutButton.Visibility = Visibility.Collapsed;
                    HangingProtocolButton.Visibility = Visibility.Collapsed;
                    HangingProtocolArrow.Visibility = Visibility.Collapsed;
                    ScrapbookButton.Visibility = Visibility.Collapsed;
                    ScrapbookArrow.Visibility = Visibility.Collapsed;
                }
                else if (ViewMode.CompareTo("VIEWMODE_SCOUT") == 0)
                {
                    // Scout mode collapses every tool, toggle-window and exam button named here,
                    // along with the separators between them.
                    SeriesLayoutButton.Visibility = Visibility.Collapsed;
                    ChooseLayoutArrow.Visibility = Visibility.Collapsed;
                    MonitorLayoutButton.Visibility = Visibility.Collapsed;
                    HangingProtocolButton.Visibility = Visibility.Collapsed;
                    HangingProtocolArrow.Visibility = Visibility.Collapsed;
                    Separator.Visibility = Visibility.Collapsed;
                    LengthMeasurementButton.Visibility = Visibility.Collapsed;
                    MeasurementAnnotationButton.Visibility = Visibility.Collapsed;
                    MeasurementAnnotationArrow.Visibility = Visibility.Collapsed;
                    AreaMeasurementAnnotationButton.Visibility = Visibility.Collapsed;
                    AreaMeasurementAnnotationArrow.Visibility = Visibility.Collapsed;
                    EditAnnotationButton.Visibility = Visibility.Collapsed;
                    AnnotateSeparator1.Visibility = Visibility.Collapsed;
                    DrawAnnotationButton.Visibility = Visibility.Collapsed;
                    DrawingAnnotationArrow.Visibility = Visibility.Collapsed;
                    AnnotationButton.Visibility = Visibility.Collapsed;
                    AnnotationArrow.Visibility = Visibility.Collapsed;
                    AnnotateSeparator2.Visibility = Visibility.Collapsed;
                    AutoWindowLevelButton.Visibility = Visibility.Collapsed;
                    WindowLevelButton.Visibility = Visibility.Collapsed;
                    ScaleButton.Visibility = Visibility.Collapsed;
                    SharpenButton.Visibility = Visibility.Collapsed;
                    InvertButton.Visibility = Visibility.Collapsed;
                    RotateButton.Visibility = Visibility.Collapsed;
                    FlipButton.Visibility = Visibility.Collapsed;
                    AnnotateSeparator3.Visibility = Visibility.Collapsed;
                    PreviewButton.Visibility = Visibility.Collapsed;
                    ScrapbookButton.Visibility = Visibility.Collapsed;
                    ScrapbookArrow.Visibility = Visibility.Collapsed;
                    ScoutButton.Visibility = Visibility.Collapsed;
                    ScoutArrow.Visibility = Visibility.Collapsed;
                    ManagerButton.Visibility = Visibility.Collapsed;
                    CloseUpdateExamButton.Visibility = Visibility.Collapsed;
                    CloseOpenExamButton.Visibility = Visibility.Collapsed;
                    TCEButton.Visibility = Visibility.Collapsed;
                    MIRCBrowserButton.Visibility = Visibility.Collapsed;
                    AnnotateSeparator4.Visibility = Visibility.Collapsed;
                    AnnotateSeparator5.Visibility = Visibility.Collapsed;
                    AnnotateSeparator6.Visibility = Visibility.Collapsed;
                }
                else if (ViewMode.CompareTo("VIEWMODE_EXTERNAL") == 0)
                {
                    // External mode keeps the measurement, drawing and image tools. It hides the
                    // layout, annotation visibility, toggle-window, exam, TCE and MIRC browser
                    // controls.
                    SeriesLayoutButton.Visibility = Visibility.Collapsed;
                    ChooseLayoutArrow.Visibility = Visibility.Collapsed;
                    MonitorLayoutButton.Visibility = Visibility.Collapsed;
                    HangingProtocolButton.Visibility = Visibility.Collapsed;
                    HangingProtocolArrow.Visibility = Visibility.Collapsed;
                    AnnotationButton.Visibility = Visibility.Collapsed;
                    AnnotationArrow.Visibility = Visibility.Collapsed;
                    AnnotateSeparator2.Visibility = Visibility.Collapsed;
                    AnnotateSeparator3.Visibility = Visibility.Collapsed;
                    PreviewButton.Visibility = Visibility.Collapsed;
                    ScrapbookButton.Visibility = Visibility.Collapsed;
                    ScrapbookArrow.Visibility = Visibility.Collapsed;
                    ScoutButton.Visibility = Visibility.Collapsed;
                    ScoutArrow.Visibility = Visibility.Collapsed;
                    ManagerButton.Visibility = Visibility.Collapsed;
                    CloseUpdateExamButton.Visibility = Visibility.Collapsed;
                    CloseOpenExamButton.Visibility = Visibility.Collapsed;
                    TCEButton.Visibility = Visibility.Collapsed;
                    MIRCBrowserButton.Visibility = Visibility.Collapsed;
                    AnnotateSeparator5.Visibility = Visibility.Collapsed;
                    AnnotateSeparator6.Visibility = Visibility.Collapsed;
                }
            }
            catch(Exception ex)
            {
                
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Menu choices from the view model pass header text, menu key and command to
        /// UpdateAnnotationImage.
        /// </summary>
        private void Radiology_MenuCommandEvent(string headerName, string menuName, MainToolbarCommand documentCommand)
        {
            UpdateAnnotationImage(headerName, menuName, documentCommand);
        }
        /// <summary>
        /// Sends a command raised by the view model to the host. A group's main button is first
        /// resolved to its last sub-tool. For example, after Ellipse was picked from the drawing
        /// menu, DrawingAnnotation is sent as Ellipse; with no earlier pick, the group default from
        /// GetAnnotationCommand is used.
        /// </summary>
        private void Radiology_DocumentCommandEvent(MainToolbarCommand documentCommand)
        {
            try
            {
                string buttonCommand = documentCommand.ToString();
                /// <summary>
                /// To avoid Context menu trigger while Drag and Drop is going on,
                /// the DocumentCommandEvent handled for Drag and Drop will return.
                /// </summary>
                if (isLeftButtonDownPressed)
                {
                    // Button_PreviewMouseMove already sent GridLayoutWindow when the drag started,
                    // so a layout command from the same press is dropped.
                    if (buttonCommand.CompareTo("ChooseLayout") == 0 || buttonCommand.CompareTo("GridLayoutWindow") == 0)
                    {
                        return;
                    }
                }
                // Comparing the names gives the same result as comparing the enum values. The list
                // holds the six group buttons that GetAnnotationCommand resolves.
                if (buttonCommand.CompareTo(MainToolbarCommand.HangingProtocol.ToString()) == 0
                    || buttonCommand.CompareTo(MainToolbarCommand.MeasurementAnnotation.ToString()) == 0
                    || buttonCommand.CompareTo(MainToolbarCommand.AreaMeasurementAnnotation.ToString()) == 0
                    || buttonCommand.CompareTo(MainToolbarCommand.DrawingAnnotation.ToString()) == 0
                    || buttonCommand.CompareTo(MainToolbarCommand.Annotation.ToString()) == 0
                    || buttonCommand.CompareTo(MainToolbarCommand.Scrapbook.ToString()) == 0)
                {
                    documentCommand = GetAnnotationCommand(documentCommand);
                }
                SetMode(documentCommand);
                // Set after SetMode; the next None press then keeps the current highlight.
                isRadiologyCommandEventTriggered = true;
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Converts a command to the numeric tool id sent to the host, read from its EnumMember
        /// value. An empty value gives -1. A value that is not a number gives 0, because TryParse
        /// writes 0 when it fails. A member without the attribute falls back to its name, which is
        /// never numeric, so it also gives 0.
        /// </summary>
        private long GetToolId(Enum value)
        {
            string description = GetDescriptionFromEnumValue(value);
            if (string.IsNullOrEmpty(description))
            {
                return -1;
            }
            long toolId = -1;
            long.TryParse(description, out toolId);
            return toolId;
        }

        /// <summary>
        /// Returns the member's EnumMember value, or the member's name when the attribute is
        /// absent; the field is looked up by value.ToString().
        /// </summary>
        private string GetDescriptionFromEnumValue(Enum value)
        {
            EnumMemberAttribute attribute = value.GetType()
            .GetField(value.ToString())
            .GetCustomAttributes(typeof(EnumMemberAttribute), false)
            .SingleOrDefault() as EnumMemberAttribute;
            return attribute == null ? value.ToString() : attribute.Value;
        }

        /// <summary>
        /// Maps a sub-tool key to a pack URI of a PNG resource in the Rad.DotNetCtrls assembly.
        /// ContextMenuName chooses the table, so the caller must set it first. An unknown key or
        /// group returns null, which makes SetBitmap's Uri constructor throw.
        /// </summary>
        private string GetImagePath(string itemValue)
        {
            try
            {
                // Each group has its own table, so a key that works in one group returns null in
                // another; for example, "Length" only resolves under "MeasurementTool".
                if (ContextMenuName == "HangingProtocolTool")
                {
                    switch (itemValue)
                    {
                        
                        case "SelectHP": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/HangingProtocol.png";
                        case "SelectTemplate": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/SelectTemplate.png";
                        default: return null;
                    }
                }
                else if (ContextMenuName == "DrawingTool")
                {
                    switch (itemValue)
                    {
                        case "Text": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/TextAnnotation.png";
                        case "Line": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/Line.png";
                        case "Arrow": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/Arrow.png";
                        case "Rectangle": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/RectangleAnnotation.png";
                        case "Ellipse": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/EllipseAnnotation.png";
                        case "Free Hand": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/FreeHandAnnotation.png";
                        case "Auto Number": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/AutoNumber.png";
                        default: return null;
                    }
                }
                else if (ContextMenuName == "MeasurementTool")
                {
                    switch (itemValue)
                    {
                        case "Length": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/LengthMeasurement.png";
                        case "Angle": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/AngleMeasurement.png";
                        case "Cobb Angle": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/CobbAngleMeasurement.png";
                        default: return null;
                    }
                }
                else if (ContextMenuName == "AreaMeasurementTool")
                {
                    switch (itemValue)
                    {
                        case "Rectangle": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/RectangularAreaMeasurement.png";
                        case "Ellipse": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/EllipseAreaMeasurement.png";
                        case "Free Hand": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/FreeHandAreaMeasurement.png";
                        default: return null;
                    }
                }
                else if (ContextMenuName == "AnnotationTool")
                {
                    switch (itemValue)
                    {
                        case "ShowSessionAnnotations": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/ShowSessionAnnotations.png";
                        case "ShowStoredAnnotations": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/ShowStoredAnnotations.png";
                        case "ShowAllAnnotations": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/ShowAllAnnotations.png";
                        default: return null;
                    }
                }
                else if (ContextMenuName == "ScrapbookTool")
                {
                    switch (itemValue)
                    {
                        case "KeyImages": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/KeyImages.png";
                        case "TeachingFiles": return "pack://application:,,,/Rad.DotNetCtrls;component/Resources/TeachingFiles.png";
                        default: return null;
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
            return null;
        }

        /// <summary>
        /// Applies a prepared sub-tool to its split button. It copies AnnotationImage's source onto
        /// the group button's image, records the command as the group's last choice, tells the view
        /// model it is the current button and highlights it. SetBitmap must have run under the same
        /// ContextMenuName first. Otherwise an earlier image is copied, or on first use
        /// AnnotationImage is null, the copy throws and nothing after it runs.
        /// </summary>
        private void SetFocus(MainToolbarCommand annotationCommand)
        {
            try
            {
                if (ContextMenuName == "HangingProtocolTool")
                {
                    HangingProtocolImage.Source = AnnotationImage.Source;
                    HangingProtocolButton.Focusable = false;
                    HangingProtocolButton.Focus();
                    TargetButton = HangingProtocolButton;
                    LastHangingProtocolCommand = annotationCommand;
                }
                else if (ContextMenuName == "DrawingTool")
                {
                    DrawingAnnotationImage.Source = AnnotationImage.Source;
                    DrawAnnotationButton.Focusable = false;
                    DrawAnnotationButton.Focus();
                    TargetButton = DrawAnnotationButton;
                    LastDrawingAnnotationCommand = annotationCommand;
                }
                else if (ContextMenuName == "MeasurementTool")
                {
                    MeasurementAnnotationImage.Source = AnnotationImage.Source;
                    MeasurementAnnotationButton.Focusable = false;
                    MeasurementAnnotationButton.Focus();
                    TargetButton = MeasurementAnnotationButton;
                    LastMeasurementAnnotationCommand = annotationCommand;
                }
                else if (ContextMenuName == "AreaMeasurementTool")
                {
                    AreaMeasurementAnnotationImage.Source = AnnotationImage.Source;
                    AreaMeasurementAnnotationButton.Focusable = false;
                    AreaMeasurementAnnotationButton.Focus();
                    TargetButton = AreaMeasurementAnnotationButton;
                    LastAreaAnnotationCommand = annotationCommand;
                }
                else if (ContextMenuName == "AnnotationTool")
                {
                    SessionAnnotationImage.Source = AnnotationImage.Source;
                    AnnotationButton.Focusable = false;
                    AnnotationButton.Focus();
                    TargetButton = AnnotationButton;
                    LastAnnotationCommand = annotationCommand;
                }
                else if (ContextMenuName == "ScrapbookTool")
                {
                    ScrapbookImage.Source = AnnotationImage.Source;
                    ScrapbookButton.Focusable = false;
                    ScrapbookButton.Focus();
                    TargetButton = ScrapbookButton;
                    LastScrapbookCommand = annotationCommand;
                }
                // Marks that a command from this toolbar was applied;
                // RadiologyHeader_PressButtonEvent, the only caller, clears it again right after.
                isRadiologyCommandEventTriggered = true;
                ((MainToolbarViewModel)this.DataContext).SetCurrentButton(TargetButton);
                HighlightButton(TargetButton);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Handles a menu item chosen through the view model. When the size menu was the last one
        /// opened, the header is treated as a size. Otherwise the menu key becomes ContextMenuName
        /// and the header is loaded as image and tooltip; the Length and hanging protocol items are
        /// applied to their buttons here, and SetMode then sends the command to the host.
        /// </summary>
        private void UpdateAnnotationImage(string HeaderName, string MenuName, MainToolbarCommand documentCommand)
        {
            try
            {
                // Right-click sets ContextMenuName to the opened menu's name; when that name is
                // "ResizeContextMenu", the header, "Small" to "Extra Large", names a size. The key
                // is then cleared so the next menu command is read normally.
                if (ContextMenuName.CompareTo("ResizeContextMenu") == 0)
                {
                    ResizeToolBar(HeaderName, true);
                    ContextMenuName = string.Empty;
                }
                else
                {
                    ContextMenuName = MenuName;
                    SetBitmap(HeaderName);
                    // These two buttons are updated here directly. Unlike the press path,
                    // Focusable is set true, so Focus() can move keyboard focus to them.
                    if (HeaderName.CompareTo("Length") == 0)
                    {
                        ((MainToolbarViewModel)this.DataContext).ResetButtonHighlight();
                        LengthMeasurementImage.Source = AnnotationImage.Source;
                        LengthMeasurementButton.Focusable = true;
                        LengthMeasurementButton.Focus();
                        HighlightButton(LengthMeasurementButton);
                        if (LastSessionAnnotationButton != null)
                        {
                            HighlightSessionAnnotationButton(LastSessionAnnotationButton);
                        }
                    }
                    else if (HeaderName.CompareTo("SelectHP") == 0 || HeaderName.CompareTo("SelectTemplate") == 0)
                    {
                        ((MainToolbarViewModel)this.DataContext).ResetButtonHighlight();
                        HangingProtocolImage.Source = AnnotationImage.Source;
                        HangingProtocolButton.Focusable = true;
                        HangingProtocolButton.Focus();
                        HighlightButton(HangingProtocolButton);
                        if (LastSessionAnnotationButton != null)
                        {
                            HighlightSessionAnnotationButton(LastSessionAnnotationButton);
                        }
                    }
                    SetMode(documentCommand);
                }
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Opens the size menu and marks the current size. Each item's icon is cleared, and the
        /// item whose header equals ToolbarSizeName gets the radio icon; for example, after a Large
        /// resize only "Large" is marked. While ToolbarSizeName is still empty no item matches,
        /// defaultRadioButton stays null and the last step throws into the empty catch, leaving the
        /// menu open with no mark.
        /// </summary>
        private void UserControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ContextMenu RightClickContextMenu = this.FindResource("RightClickContextMenu") as ContextMenu;
                RightClickContextMenu.PlacementTarget = (sender as UserControl);
                RightClickContextMenu.IsOpen = true;
                // Lets UpdateAnnotationImage read the next menu command as a size choice.
                ContextMenuName = RightClickContextMenu.Name;
                MenuItem defaultRadioButton = null;
                foreach (MenuItem child in RightClickContextMenu.Items)
                {
                    child.Icon = null;
                    if (child.Header.Equals(ToolbarSizeName))
                    {
                        defaultRadioButton = child;
                    }
                }
                defaultRadioButton.Icon = GetRadioIcon();

            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Sets the control's height and the size of every toolbar icon. The down arrows only get
        /// the height, so their width is left unchanged.
        /// </summary>
        private void SetImageDimension(long userControlHeight, long imageHeight, long imageWidth)
        {
            this.Height = userControlHeight;
            SeriesLayoutImage.Height = imageHeight;
            SeriesLayoutImage.Width = imageWidth;

            ChooseLayoutImage.Height = imageHeight;
            ChooseLayoutImage.Width = imageWidth;
            ChooseLayoutDownArrow.Height = imageHeight;

            ChangeMonitorLayoutImage.Height = imageHeight;
            ChangeMonitorLayoutImage.Width = imageWidth;

            HangingProtocolImage.Height = imageHeight;
            HangingProtocolImage.Width = imageWidth;
            HangingProtocolDownArrow.Height = imageHeight;

            LengthMeasurementImage.Height = imageHeight;
            LengthMeasurementImage.Width = imageWidth;

            MeasurementAnnotationImage.Height = imageHeight;
            MeasurementAnnotationImage.Width = imageWidth;
            MeasurementDownArrow.Height = imageHeight;

            AreaMeasurementAnnotationImage.Height = imageHeight;
            AreaMeasurementAnnotationImage.Width = imageWidth;
            AreaMeasurementDownArrow.Height = imageHeight;

            EditAnnotationImage.Height = imageHeight;
            EditAnnotationImage.Width = imageWidth;

            DrawingAnnotationImage.Height = imageHeight;
            DrawingAnnotationImage.Width = imageWidth;
            DrawingDownArrow.Height = imageHeight;

            SessionAnnotationImage.Height = imageHeight;
            SessionAnnotationImage.Width = imageWidth;
            AnnotationDownArrow.Height = imageHeight;

            AutoLevelImage.Height = imageHeight;
            AutoLevelImage.Width = imageWidth;

            WindowLevelImage.Height = imageHeight;
            WindowLevelImage.Width = imageWidth;

            ScaleImage.Height = imageHeight;
            ScaleImage.Width = imageWidth;

            SharpenImage.Height = imageHeight;
            SharpenImage.Width = imageWidth;

            InvertImage.Height = imageHeight;
            InvertImage.Width = imageWidth;

            FlipImage.Height = imageHeight;
            FlipImage.Width = imageWidth;

            RotateImage.Height = imageHeight;
            RotateImage.Width = imageWidth;

            PreviewImage.Height = imageHeight;
            PreviewImage.Width = imageWidth;

            ScrapbookImage.Height = imageHeight;
            ScrapbookImage.Width = imageWidth;
            ScrapbookDownArrow.Height = imageHeight;

            ScoutImage.Height = imageHeight;
            ScoutImage.Width = imageWidth;
            ScoutDownArrow.Height = imageHeight;

            ManagerImage.Height = imageHeight;
            ManagerImage.Width = imageWidth;

            CloseExamImage.Height = imageHeight;
            CloseExamImage.Width = imageWidth;

            OpenExamImage.Height = imageHeight;
            OpenExamImage.Width = imageWidth;

            TCEImage.Height = imageHeight;
            TCEImage.Width = imageWidth;

            MIRCBrowserImage.Height = imageHeight;
            MIRCBrowserImage.Width = imageWidth;
        }
        /// <summary>
        /// Applies a named size and remembers it. Each name sets control height, icon height, icon
        /// width and an index: Small 39, 27, 25, index 0; Medium 50, 36, 34, index 1; Large 56, 45,
        /// 43, index 2; Extra Large 64, 54, 51, index 3. Any other text gets the Medium dimensions
        /// and index 1.
        /// </summary>
        private void ResizeToolBar(string value, bool isNotifyParent)
        {
            try
            {
                switch (value)
                {
                    case "Small":
                        {
                            SetImageDimension(39, 27, 25);
                            ToolbarSizeValue = 0;
                            break;
                        }
                    case "Medium":
                        {
                            SetImageDimension(50, 36, 34);
                            ToolbarSizeValue = 1;
                            break;
                        }
                    case "Large":
                        {
                            SetImageDimension(56, 45, 43);
                            ToolbarSizeValue = 2;
                            break;
                        }
                    case "Extra Large":
                        {
                            SetImageDimension(64, 54, 51);
                            ToolbarSizeValue = 3;
                            break;
                        }
                    default:
                        {
                            SetImageDimension(50, 36, 34);
                            ToolbarSizeValue = 1;
                            break;
                        }
                }
                // Stored after the switch, so an unknown name is kept as given and later matches
                // no item in the size menu.
                ToolbarSizeName = value;
                if(isNotifyParent)
                {
                   // The host receives the index plus 32780; for example, Large sends 32782. Both
                   // callers pass true, so a size the host itself requested is also reported back
                   // to it.
                   axRadMainToolbar.SetToolbarSize(ToolbarSizeValue+32780);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Builds the radio mark shown in the size menu. A new Image is created per call, because a
        /// WPF element can have only one logical parent, so one instance could not be shared across
        /// menu items.
        /// </summary>
        private System.Windows.Controls.Image GetRadioIcon()
        {
            try
            {
                var iconPath = "pack://application:,,,/Rad.DotNetCtrls;component/Resources/ActivePatientIcon.png";
                return new System.Windows.Controls.Image
                {
                    Source = new BitmapImage(new Uri(iconPath, UriKind.RelativeOrAbsolute))
                };
            }
            catch(Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Sends a command's tool id to the host. If the host is not set yet or the id lookup
        /// throws, the exception is swallowed and nothing is sent.
        /// </summary>
        private void SetMode(MainToolbarCommand documentCommand)
        {
            try
            {
               axRadMainToolbar.SetMode(GetToolId(documentCommand));
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Resolves a group's main button to its last chosen sub-tool. When none was chosen yet,
        /// the group default is used: SelectHP, AngleMeasurement, RectangleAreaMeasurement, Text,
        /// SessionAnnotation or KeyImages. Any other command yields None.
        /// </summary>
        private MainToolbarCommand GetAnnotationCommand(MainToolbarCommand buttonCommand)
        {
            switch(buttonCommand)
            {
                case MainToolbarCommand.HangingProtocol:
                    {
                        if(LastHangingProtocolCommand.ToString()=="None")
                        {
                            return MainToolbarCommand.SelectHP;
                        }
                        else
                        {
                            return LastHangingProtocolCommand;
                        }
                    }
                case MainToolbarCommand.MeasurementAnnotation:
                    {
                        if (LastMeasurementAnnotationCommand.ToString() == "None")
                        {
                            return MainToolbarCommand.AngleMeasurement;
                        }
                        else
                        {
                            return LastMeasurementAnnotationCommand;
                        }
                    }
                case MainToolbarCommand.AreaMeasurementAnnotation:
                    {
                        if (LastAreaAnnotationCommand.ToString() == "None")
                        {
                            return MainToolbarCommand.RectangleAreaMeasurement;
                        }
                        else
                        {
                            return LastAreaAnnotationCommand;
                        }
                    }
                case MainToolbarCommand.DrawingAnnotation:
                    {
                        if (LastDrawingAnnotationCommand.ToString() == "None")
                        {
                            return MainToolbarCommand.Text;
                        }
                        else
                        {
                            return LastDrawingAnnotationCommand;
                        }
                    }
                case MainToolbarCommand.Annotation:
                    {
                        if (LastAnnotationCommand.ToString() == "None")
                        {
                            return MainToolbarCommand.SessionAnnotation;
                        }
                        else
                        {
                            return LastAnnotationCommand;
                        }
                    }
                case MainToolbarCommand.Scrapbook:
                    {
                        if(LastScrapbookCommand.ToString()=="None")
                        {
                            return MainToolbarCommand.KeyImages;
                        }
                        else
                        {
                            return LastScrapbookCommand;
                        }
                    }
                default:
                    {
                        return MainToolbarCommand.None;
                    }
            }
        }

        /// <summary>
        /// Loads the image and tooltip for a sub-tool key under the current ContextMenuName,
        /// putting the image into a new AnnotationImage. If the key has no path, AnnotationImage
        /// keeps its previous value.
        /// </summary>
        private void SetBitmap(string value)
        {
            try
            {
                // The tooltip is set first, so it still changes when no image path exists.
                SetToolTip(value);
                BitmapImage theBitmap = new BitmapImage(new Uri(GetImagePath(value), UriKind.Absolute));
                AnnotationImage = new System.Windows.Controls.Image();
                AnnotationImage.Source = theBitmap;
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// Starts a possible drag: records where the left button went down and clears the drag flag
        /// left from any earlier press.
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isLeftButtonDownPressed = false;
            DragStartPoint = e.GetPosition(null);
        }

        /// <summary>
        /// Once the pointer moves far enough with the left button down, the press becomes a drag
        /// and GridLayoutWindow is sent to the host. The flag makes this happen at most once per
        /// press, and Radiology_DocumentCommandEvent uses it to drop the layout command from the
        /// same press.
        /// </summary>
        private void Button_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (IsDragging(DragStartPoint, e) && isLeftButtonDownPressed == false)
            {
                isLeftButtonDownPressed = true;
                SetMode(MainToolbarCommand.GridLayoutWindow);
            }
        }

        /// <summary>
        /// A drag needs the left button held and a move larger than the system minimum drag
        /// distance on either axis. For example, with a threshold of 4, a move of 5 pixels right
        /// and 0 down counts, while a move of 3 by 3 does not.
        /// </summary>
        private static bool IsDragging(Point dragStartPoint, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Vector diff = e.GetPosition(null) - dragStartPoint;
                return (e.LeftButton == MouseButtonState.Pressed &&
                        (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                         Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance));
            }
            return false;
        }

        /// <summary>
        /// Ends any drag, so later layout commands are handled again.
        /// </summary>
        private void Button_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            isLeftButtonDownPressed = false;
        }
        /// <summary>
        /// Sets the tooltip of the group's split button for a sub-tool key under the current
        /// ContextMenuName. A key with no case leaves the tooltip unchanged; this covers "Auto
        /// Number", "Length", and any key when ContextMenuName matches no group.
        /// </summary>
        private void SetToolTip(string itemValue)
        {
            try
            {
                if (ContextMenuName == "HangingProtocolTool")
                {
                    switch (itemValue)
                    {
                        case "SelectHP": 
                            {
                                HangingProtocolButton.ToolTip = "Select Hanging Protocol";
                                break;
                            }
                        case "SelectTemplate": 
                            {
                                HangingProtocolButton.ToolTip = "Select Template";
                                break;
                            }
                        default: break;
                    }
                }
                else if (ContextMenuName == "DrawingTool")
                {
                    switch (itemValue)
                    {
                        case "Text":
                        case "Line":
                        case "Arrow":
                        case "Rectangle":
                        case "Ellipse":
                        case "Free Hand":
                            {
                                // The text is built from the key; for example, "Free Hand" gives
                                // "Free Hand Annotation".
                                DrawAnnotationButton.ToolTip = $"{itemValue} Annotation";
                                break;
                            }
                        default: break;
                    }
                }
                else if (ContextMenuName == "MeasurementTool")
                {
                    switch (itemValue)
                    {
                        case "Angle":
                        case "Cobb Angle":
                            {
                                // For example, "Cobb Angle" gives "Cobb Angle Measurement".
                                MeasurementAnnotationButton.ToolTip = $"{itemValue} Measurement";
                                break;
                            }
                        default: break;
                    }
                }
                else if (ContextMenuName == "AreaMeasurementTool")
                {
                    switch (itemValue)
                    {
                        case "Rectangle": 
                            {
                                AreaMeasurementAnnotationButton.ToolTip = "Rectangular Area Measurement";
                                break;
                            }
                        case "Ellipse": 
                            {
                                AreaMeasurementAnnotationButton.ToolTip = "Elliptical Area Measurement";
                                break;
                            }
                        case "Free Hand": 
                            {
                                AreaMeasurementAnnotationButton.ToolTip = "Freehand Area Measurement";
                                break;
                            }
                        default: break;
                    }
                }
                else if (ContextMenuName == "AnnotationTool")
                {
                    switch (itemValue)
                    {
                        case "ShowSessionAnnotations": 
                            {
                                AnnotationButton.ToolTip = "Show Session Annotations";
                                break;
                            }
                        case "ShowStoredAnnotations": 
                            {
                                AnnotationButton.ToolTip = "Show Stored Annotations";
                                break;
                            }
                        case "ShowAllAnnotations": 
                            {
                                AnnotationButton.ToolTip = "Show All Annotations";
                                break;
                            }
                        default: break;
                    }
                }
                else if(ContextMenuName == "ScrapbookTool")
                {
                    switch (itemValue)
                    {
                        case "KeyImages":
                            {
                                ScrapbookButton.ToolTip = "View Scrapbook";
                                break;
                            }
                        case "TeachingFiles":
                            {
                                ScrapbookButton.ToolTip = "Create Teaching Files";
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Maps a size index given as text to its size name, for example "2" gives "Large". Any
        /// other text gives "Medium". This is the same mapping UpdateToolbarSize uses for numbers.
        /// </summary>
        private string GetToolbarSize(string value)
        {
            try
            {
                switch (value)
                {
                    case "0": return "Small";
                    case "1": return "Medium";
                    case "2": return "Large";
                    case "3": return "Extra Large"; 
                    default: return "Medium";
                }
            }
            catch(Exception ex)
            {

            }
            return "Medium";
        }

        /// <summary>
        /// Marks a button with a 1-pixel border in the system highlight color. By default the view
        /// model is also told it is the active button. PressButton passes false so a toggle window
        /// can be marked without becoming active. A null button does nothing.
        /// </summary>
        private void HighlightButton(Button theButton, bool theSetActiveButtonRequired = true)
        {
            if (theButton == null)
            {
                return;
            }
            try
            {
               
                theButton.BorderBrush = System.Windows.SystemColors.HighlightBrush;
                theButton.BorderThickness = new Thickness(1);
                if (theSetActiveButtonRequired)
                {
                    ((MainToolbarViewModel)this.DataContext).SetActiveButton(theButton);
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Resizes in response to the host. When the index equals the one already applied, it
        /// returns false without doing anything. Otherwise it maps 0 to 3 to a size name and
        /// anything else to Medium, resizes and returns true. For example, 7 applies Medium and
        /// stores index 1, so a later 7 resizes again because it never equals the stored index.
        /// </summary>
        private bool UpdateToolbarSize(long size)
        {
            try
            {
                if (ToolbarSizeValue == size)
                {
                    return false;
                }
                string toolBarSizeType = "Medium";
                switch (size)
                {
                    case 0:
                        {
                            toolBarSizeType = "Small";
                            break;
                        }
                    case 1:
                        {
                            toolBarSizeType = "Medium";
                            break;
                        }
                    case 2:
                        {
                            toolBarSizeType = "Large";
                            break;
                        }
                    case 3:
                        {
                            toolBarSizeType = "Extra Large";
                            break;
                        }
                    default:
                        toolBarSizeType = "Medium";
                        break;
                }
                ResizeToolBar(toolBarSizeType, true);
                return true;
            }
            catch(Exception ex)
            {
                
            }
            return false;
        }

        /// <summary>
        /// Only GridLayoutWindow has a visibility switch here; its series layout button and arrow
        /// are shown or collapsed together. Other ids change nothing but still return true; false
        /// comes only from an exception.
        /// </summary>
        private bool ShowButton(long buttonId, bool isEnable)
        {
            try
            {
                if (ToEnum<MainToolbarCommand>(buttonId.ToString()) == MainToolbarCommand.GridLayoutWindow)
                {
                    SeriesLayoutButton.Visibility = isEnable ? Visibility.Visible : Visibility.Collapsed;
                    ChooseLayoutArrow.Visibility = isEnable ? Visibility.Visible : Visibility.Collapsed;
                }
                return true;
            }
            catch(Exception ex)
            {
                
            }

            return false;
        }

        /// <summary>
        /// Host request to enable a button and then either press it or drop its highlight.
        /// isPressed is stored first so that EnableButton's annotation path sees it. Enabling runs
        /// before the press, so a newly enabled button can be highlighted.
        /// </summary>
        private bool PressEnableButton(long buttonId, bool isEnable, bool isPress)
        {
            try
            {
                isPressed=isPress;
                EnableButton(buttonId, isEnable);
                if (isPress)
                {
                    // isEnable doubles as the toggle state for the toggle windows in the press
                    // handler.
                    External_PressButtonEventHandler(buttonId, isEnable);
                    // A pressed annotation id marks the annotation button as the one to keep
                    // highlighted, until RemoveFocus clears it.
                    MainToolbarCommand pressedId = ToEnum<MainToolbarCommand>(buttonId.ToString());
                    if (pressedId == MainToolbarCommand.Annotation || pressedId == MainToolbarCommand.SessionAnnotation
                        || pressedId == MainToolbarCommand.StoredAnnotation || pressedId == MainToolbarCommand.AllAnnotation)
                    {
                        LastSessionAnnotationButton = AnnotationButton;
                    }
                }
                else
                {
                    // A release only acts on annotation ids; RemoveFocus ignores other ids.
                    RemoveFocus(buttonId);
                }
                    return true;
            }
            catch (Exception ex)
            {
                
            }

            return false;
        }

        /// <summary>
        /// Enables or disables the control that belongs to a host id. The first switch turns group
        /// ids into the sub-tool the second switch handles; for example, Annotation becomes
        /// SessionAnnotation and TeachingFiles becomes TCE. The second switch then sets a button
        /// directly or hands off to the annotation, hanging protocol or teaching files updaters.
        /// Ids with no case, such as KeyImages after the Scrapbook mapping, change nothing.
        /// </summary>
        private bool EnableButton(long buttonId, bool isEnable)
        {
            try
            {
                MainToolbarCommand radButtonId = ToEnum<MainToolbarCommand>(buttonId.ToString());
                switch(radButtonId)
                {
                    case MainToolbarCommand.MeasurementAnnotation:
                        {
                            radButtonId = MainToolbarCommand.LengthMeasurement;
                            break;
                        }
                    case MainToolbarCommand.HangingProtocol:
                        {
                            radButtonId = MainToolbarCommand.SelectHP;
                            break;
                        }
                    case MainToolbarCommand.AreaMeasurementAnnotation:
                        {
                            radButtonId = MainToolbarCommand.RectangleAreaMeasurement;
                            break;
                        }
                    case MainToolbarCommand.DrawingAnnotation:
                        {
                            radButtonId = MainToolbarCommand.Text;
                            break;
                        }
                    case MainToolbarCommand.Annotation:
                        {
                            radButtonId = MainToolbarCommand.SessionAnnotation;
                            break;
                        }
                    case MainToolbarCommand.Scrapbook:
                        {
                            radButtonId = MainToolbarCommand.KeyImages;
                            break;
                        }
                    case MainToolbarCommand.TeachingFiles:
                        {
                            radButtonId = MainToolbarCommand.TCE;
                            break;
                        }
                }
                switch (radButtonId)
                {
                    case MainToolbarCommand.GridLayoutWindow:
                        {
                            SeriesLayoutButton.IsEnabled = isEnable;
                            ChooseLayoutArrow.IsEnabled = isEnable;
                            break;
                        }
                    case MainToolbarCommand.MonitorLayout:
                        {
                            MonitorLayoutButton.IsEnabled = isEnable;
                            break;
                        }
                    case MainToolbarCommand.TeachingFiles:
                    case MainToolbarCommand.TCE:
                        {
                            UpdateScrapBookMenuProperties(radButtonId, isEnable);
                            break;
                        }
                    case MainToolbarCommand.MIRCBrowser:
                        {
                            MIRCBrowserButton.IsEnabled = isEnable;
                            break;
                        }
                    case MainToolbarCommand.Annotation:
                    case MainToolbarCommand.SessionAnnotation:
                        {
                            radButtonId = MainToolbarCommand.SessionAnnotation;
                            UpdateAnnotationMenuProperties(radButtonId, isEnable);
                            break;
                        }
                    case MainToolbarCommand.StoredAnnotation:
                    case MainToolbarCommand.AllAnnotation:
                        {
                            UpdateAnnotationMenuProperties(radButtonId, isEnable);
                            break;
                        }
                    case MainToolbarCommand.HangingProtocol:
                    case MainToolbarCommand.SelectHP:
                        {
                            radButtonId = MainToolbarCommand.SelectHP;
                            UpdateHPMenuProperties(radButtonId, isEnable);
                            break;
                        }
                    case MainToolbarCommand.SelectTemplate:
                        {
                            UpdateHPMenuProperties(radButtonId, isEnable);
                            break;
                        }
                }

                return true;
            }
            catch(Exception ex)
            {
                
            }
            return false;
        }
        /// <summary>
        /// Enables or disables the hanging protocol button and the menu item for the id, then
        /// refreshes the button image from that item. When the button already has the requested
        /// state, it returns false and changes nothing. SelectTemplate always ends with the same
        /// state as the chosen item, and the arrow is set enabled in both cases.
        /// </summary>
        private bool UpdateHPMenuProperties(MainToolbarCommand radButtonId, bool isEnable)
        {
            try
            {
                if (HangingProtocolButton.IsEnabled == isEnable)
                {
                    return false;
                }
                System.Windows.Controls.MenuItem menuItem = SelectHP;
                if (radButtonId == MainToolbarCommand.SelectHP)
                {
                    menuItem = SelectHP;
                }else if (radButtonId == MainToolbarCommand.SelectTemplate)
                {
                    menuItem = SelectTemplate;
                }     
                // Set only so that SetBitmap picks the hanging protocol image and tooltip, and
                // cleared again before returning. The item's header text is the lookup key, so it
                // must equal "SelectHP" or "SelectTemplate" for an image to load.
                ContextMenuName = "HangingProtocolTool";
                menuItem.IsEnabled = isEnable;
                SelectTemplate.IsEnabled = menuItem.IsEnabled;
                HangingProtocolArrow.IsEnabled = true;
                SetBitmap((string)menuItem.Header);
                HangingProtocolImage.Source = AnnotationImage.Source;
                HangingProtocolButton.IsEnabled = isEnable;
                ContextMenuName = string.Empty;
                return true;
            }
            catch(Exception ex)
            {
               
            }
            return false;
        }
        /// <summary>
        /// Enables or disables the annotation button and checks only the menu item for the id. A
        /// request that changes nothing returns false after unchecking all three items; that means
        /// the same enabled state, the same last annotation command, and not a press. Enabling
        /// turns all three items on, while disabling turns off only the chosen item, the button and
        /// its arrow.
        /// </summary>
        private bool UpdateAnnotationMenuProperties(MainToolbarCommand radButtonId, bool isEnable)
        {
            try
            {
                if (AnnotationButton.IsEnabled == isEnable && LastAnnotationCommand == radButtonId && isPressed == false)
                {
                    StoredAnnotations.IsChecked = false;
                    AllAnnotations.IsChecked = false;
                    SessionAnnotations.IsChecked = false;
                    return false;
                }
                System.Windows.Controls.MenuItem menuItem = SessionAnnotations;
                switch (radButtonId)
                {
                    case MainToolbarCommand.Annotation:
                    case MainToolbarCommand.SessionAnnotation:
                        {
                            menuItem = SessionAnnotations;
                            StoredAnnotations.IsChecked = false;
                            AllAnnotations.IsChecked = false;
                            SessionAnnotations.IsChecked = true;
                            break;
                        }
                    case MainToolbarCommand.StoredAnnotation:
                        {
                            menuItem = StoredAnnotations;
                            SessionAnnotations.IsChecked = false;
                            AllAnnotations.IsChecked = false;
                            StoredAnnotations.IsChecked = true;
                            break;
                        }
                    case MainToolbarCommand.AllAnnotation:
                        {
                            menuItem = AllAnnotations;
                            StoredAnnotations.IsChecked = false;
                            SessionAnnotations.IsChecked = false;
                            AllAnnotations.IsChecked = true;
                            break;
                        }
                }
                // Temporary key for SetBitmap, cleared below; the chosen item's header must match
                // an AnnotationTool key for its image to load.
                ContextMenuName = "AnnotationTool";
                menuItem.IsEnabled = isEnable;
                SetBitmap((string)menuItem.Header);
                SessionAnnotationImage.Source = AnnotationImage.Source;
                AnnotationButton.IsEnabled = isEnable;
                AnnotationArrow.IsEnabled = isEnable;
                if (isEnable)
                {
                    SessionAnnotations.IsEnabled = true;
                    StoredAnnotations.IsEnabled = true;
                    AllAnnotations.IsEnabled = true;
                }
                ContextMenuName = string.Empty;
                return true;
            }
            catch(Exception ex)
            {
                
            }
            return false;

        }
        /// <summary>
        /// Sets the enabled state of the TeachingFiles menu item for either id that reaches it. The
        /// ContextMenuName set here is cleared again before it returns.
        /// </summary>
        private bool UpdateScrapBookMenuProperties(MainToolbarCommand radButtonId, bool isEnable)
        {
            try
            {
                System.Windows.Controls.MenuItem menuItem = TeachingFiles;
                ContextMenuName = "ScrapbookTool";
                menuItem.IsEnabled = isEnable;
                TeachingFiles.IsEnabled = menuItem.IsEnabled;
                ContextMenuName = string.Empty;
                return true;
            }
            catch(Exception ex)
            {
                
            }
            return false;
        }
       
        /// <summary>
        /// Finds the member whose EnumMember value equals the text; a host id is matched through
        /// id.ToString(). With no match it returns default(T), the member whose underlying value is
        /// 0. Single() throws if any member checked before the match lacks the attribute.
        /// </summary>
        private static T ToEnum<T>(string value)
        {
            Type enumType = typeof(T);

            foreach (string name in Enum.GetNames(enumType))
            {
                if (((EnumMemberAttribute[])enumType
                                                .GetField(name)
                                                .GetCustomAttributes(typeof(EnumMemberAttribute), true))
                                                .Single().Value == value)
                {
                    return (T)Enum.Parse(enumType, name);
                }

            }

            return default(T);
        }
        /// <summary>
        /// Reverse of ToEnum: returns a member's EnumMember value. It throws if the value has no
        /// defined name or the member has no attribute.
        /// </summary>
        private static string ToEnumString<T>(T value)
        {
            Type enumType = typeof(T);
            string name = Enum.GetName(enumType, value);
            return ((EnumMemberAttribute[])enumType.GetField(name)
                                                   .GetCustomAttributes(typeof(EnumMemberAttribute), true))
                                                   .Single().Value;
        }

        /// <summary>
        /// For any of the four annotation ids, drops the annotation button's highlight and forgets
        /// the button, so later presses stop reapplying its border.
        /// </summary>
        private void RemoveFocus(long buttonId)
        {
            MainToolbarCommand radButtonId = ToEnum<MainToolbarCommand>(buttonId.ToString());
            switch(radButtonId)
            {
                case MainToolbarCommand.Annotation:
                case MainToolbarCommand.SessionAnnotation:
                case MainToolbarCommand.StoredAnnotation:
                case MainToolbarCommand.AllAnnotation:
                    {
                        ((MainToolbarViewModel)this.DataContext).ResetButtonHighlight(AnnotationButton);
                        LastSessionAnnotationButton = null;
                        break;
                    }
            }
        }

        /// <summary>
        /// Draws the same border as HighlightButton but does not tell the view model, so reapplying
        /// it after a reset leaves the active button as it was.
        /// </summary>
        private void HighlightSessionAnnotationButton(Button theButton)
        {
            if (theButton == null)
            {
                return;
            }
            try
            {
                theButton.BorderBrush = System.Windows.SystemColors.HighlightBrush;
                theButton.BorderThickness = new Thickness(1);
            }
            catch (Exception ex)
            {
                
            }
        }
    }

}
