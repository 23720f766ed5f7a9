/*
 * Maps every toolbar button and menu item to a MessageCommand that carries a fixed
 * MainToolbarCommand value and calls one shared handler. The handler acts on the sender's type: a
 * button in the arrow range opens its drop-down, any other button raises DocumentCommandEvent, and
 * a menu item raises MenuCommandEvent. These events are the only way a click leaves the view
 * model. CurrentButton and ActiveButton change only through their Set methods, and the reset
 * methods clear a highlight by removing the button's local border brush and thickness.
 */
using Rad.DotNetCtrls.Message;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Rad.DotNetCtrls.ViewModel {
  /// <summary>
  /// DataContext of MainToolbarView: one MessageCommand per button and menu item (the command
  /// parameter is the Button or MenuItem itself), and the highlight state of the toolbar buttons.
  /// </summary>
  [ComVisible(false)]
  public class MainToolbarViewModel : GalaSoft.MvvmLight.ViewModelBase {
    /// <summary>
    /// Each of these commands is assigned once, in the constructor, and the private setters keep it
    /// from being replaced. A new command needs its own line there as well, or its button gets no
    /// command.
    /// </summary>
    public MessageCommand SeriesLayoutCommand { get; private set; }
    public MessageCommand ChooseLayoutCommand { get; private set; }
    public MessageCommand ChooseLayoutArrowCommand { get; private set; }
    public MessageCommand MonitorLayoutCommand { get; private set; }
    public MessageCommand HangingProtocolCommand { get; private set; }
    public MessageCommand HangingProtocolArrowCommand { get; private set; }
    public MessageCommand SelectHPCommand { get; private set; }
    public MessageCommand SelectTemplateCommand { get; private set; }
    public MessageCommand LengthMeasurementCommand { get; private set; }
    public MessageCommand MeasurementAnnotationCommand { get; private set; }
    public MessageCommand MeasurementToolArrowCommand { get; private set; }
    public MessageCommand AngleMeasurementCommand { get; private set; }
    public MessageCommand CobbAngleMeasurementCommand { get; private set; }
    public MessageCommand AreaMeasurementAnnotationCommand { get; private set; }
    public MessageCommand AreaMeasurementToolArrowCommand { get; private set; }
    public MessageCommand RectangleAreaMeasurementCommand { get; private set; }
    public MessageCommand EllipseAreaMeasurementCommand { get; private set; }
    public MessageCommand FreeHandAreaMeasurementCommand { get; private set; }
    public MessageCommand EditAnnotationCommand { get; private set; }
    public MessageCommand AnnotationCommand { get; private set; }
    public MessageCommand AnnotationArrowCommand { get; private set; }
    public MessageCommand SessionAnnotationCommand { get; private set; }
    public MessageCommand StoredAnnotationCommand { get; private set; }
    public MessageCommand AllAnnotationCommand { get; private set; }
    public MessageCommand DrawingAnnotationCommand { get; private set; }
    public MessageCommand DrawToolArrowCommand { get; private set; }
    public MessageCommand TextCommand { get; private set; }
    public MessageCommand LineCommand { get; private set; }
    public MessageCommand ArrowCommand { get; private set; }
    public MessageCommand RectangleCommand { get; private set; }
    public MessageCommand EllipseCommand { get; private set; }
    public MessageCommand FreeHandCommand { get; private set; }
    public MessageCommand AutoNumberCommand { get; private set; }
    public MessageCommand AutoWindowLevelCommand { get; private set; }
    public MessageCommand WindowLevelCommand { get; private set; }
    public MessageCommand ScaleCommand { get; private set; }
    public MessageCommand SharpenCommand { get; private set; }
    public MessageCommand InvertCommand { get; private set; }
    public MessageCommand FlipCommand { get; private set; }
    public MessageCommand RotateCommand { get; private set; }
    public MessageCommand PreviewCommand { get; private set; }
    public MessageCommand ScrapbookCommand { get; private set; }
    public MessageCommand ScrapbookArrowCommand { get; private set; }
    public MessageCommand KeyImagesCommand { get; private set; }
    public MessageCommand TeachingFilesCommand { get; private set; }
    public MessageCommand ScoutCommand { get; private set; }
    public MessageCommand ScoutArrowCommand { get; private set; }
    public MessageCommand ManagerCommand { get; private set; }
    public MessageCommand QuitCaseCommand { get; private set; }
    public MessageCommand NextCaseCommand { get; private set; }
    public MessageCommand TCECommand { get; private set; }
    public MessageCommand MIRCBrowserCommand { get; private set; }
    public MessageCommand SmallCommand { get; private set; }
    public MessageCommand MediumCommand { get; private set; }
    public MessageCommand LargeCommand { get; private set; }
    public MessageCommand ExtraLargeCommand { get; private set; }

    /// <summary>
    /// A button's command, for the view to send to the host.
    /// </summary>
    public event Action<MainToolbarCommand> DocumentCommandEvent;
    /// <summary>
    /// A menu item's header, the name of its menu and its command.
    /// </summary>
    public event Action<string, string, MainToolbarCommand> MenuCommandEvent;
    /// <summary>
    /// The view shows a command's button as pressed on this event, as on the host's PressButton.
    /// Nothing in the toolbar raises it: presses come from the host.
    /// </summary>
#pragma warning disable CS0067
    public event Action<MainToolbarCommand> PressButtonEvent;
#pragma warning restore CS0067

    /// <summary>
    /// The group button of the tool last chosen from a menu, and the highlighted tool button.
    /// </summary>
    public Button CurrentButton { get; private set; }
    /// <summary>
    /// Set only through SetActiveButton. It is cleared by ResetButtonHighlight, and by
    /// ResetWindowButtonHighlight when that method is given this same instance; null means no tool
    /// button is highlighted.
    /// </summary>
    public Button ActiveButton { get; private set; }

    /// <summary>
    /// All commands share MainToolbarCommandEventHandler, so the enum value given here is the only
    /// thing that tells one click from another; two properties built with the same value would act
    /// alike.
    /// </summary>
    public MainToolbarViewModel() {
      // The name says series layout, but the host receives GridLayoutWindow for this button.
      SeriesLayoutCommand = new MessageCommand(MainToolbarCommand.GridLayoutWindow, MainToolbarCommandEventHandler);
      ChooseLayoutCommand = new MessageCommand(MainToolbarCommand.ChooseLayout, MainToolbarCommandEventHandler);
      // An arrow command opens a drop-down only when its enum value falls inside the range the
      // handler checks; the property name plays no part.
      ChooseLayoutArrowCommand = new MessageCommand(MainToolbarCommand.ChooseLayoutDownArrow, MainToolbarCommandEventHandler);
      MonitorLayoutCommand = new MessageCommand(MainToolbarCommand.MonitorLayout, MainToolbarCommandEventHandler);
      HangingProtocolCommand = new MessageCommand(MainToolbarCommand.HangingProtocol, MainToolbarCommandEventHandler);
      HangingProtocolArrowCommand = new MessageCommand(MainToolbarCommand.HangingProtocolArrow, MainToolbarCommandEventHandler);
      SelectHPCommand = new MessageCommand(MainToolbarCommand.SelectHP, MainToolbarCommandEventHandler);
      SelectTemplateCommand = new MessageCommand(MainToolbarCommand.SelectTemplate, MainToolbarCommandEventHandler);
      LengthMeasurementCommand = new MessageCommand(MainToolbarCommand.LengthMeasurement, MainToolbarCommandEventHandler);
      MeasurementAnnotationCommand = new MessageCommand(MainToolbarCommand.MeasurementAnnotation, MainToolbarCommandEventHandler);
      MeasurementToolArrowCommand = new MessageCommand(MainToolbarCommand.MeasurementToolArrow, MainToolbarCommandEventHandler);
      AngleMeasurementCommand = new MessageCommand(MainToolbarCommand.AngleMeasurement, MainToolbarCommandEventHandler);
      CobbAngleMeasurementCommand = new MessageCommand(MainToolbarCommand.CobbAngleMeasurement, MainToolbarCommandEventHandler);
      AreaMeasurementAnnotationCommand = new MessageCommand(MainToolbarCommand.AreaMeasurementAnnotation, MainToolbarCommandEventHandler);
      AreaMeasurementToolArrowCommand = new MessageCommand(MainToolbarCommand.AreaMeasurementToolArrow, MainToolbarCommandEventHandler);
      RectangleAreaMeasurementCommand = new MessageCommand(MainToolbarCommand.RectangleAreaMeasurement, MainToolbarCommandEventHandler);
      EllipseAreaMeasurementCommand = new MessageCommand(MainToolbarCommand.EllipseAreaMeasurement, MainToolbarCommandEventHandler);
      FreeHandAreaMeasurementCommand = new MessageCommand(MainToolbarCommand.FreeHandAreaMeasurement, MainToolbarCommandEventHandler);
      EditAnnotationCommand = new MessageCommand(MainToolbarCommand.EditAnnotation, MainToolbarCommandEventHandler);
      AnnotationCommand = new MessageCommand(MainToolbarCommand.Annotation, MainToolbarCommandEventHandler);
      AnnotationArrowCommand = new MessageCommand(MainToolbarCommand.AnnotationArrow, MainToolbarCommandEventHandler);
      SessionAnnotationCommand = new MessageCommand(MainToolbarCommand.SessionAnnotation, MainToolbarCommandEventHandler);
      StoredAnnotationCommand = new MessageCommand(MainToolbarCommand.StoredAnnotation, MainToolbarCommandEventHandler);
      AllAnnotationCommand = new MessageCommand(MainToolbarCommand.AllAnnotation, MainToolbarCommandEventHandler);
      DrawingAnnotationCommand = new MessageCommand(MainToolbarCommand.DrawingAnnotation, MainToolbarCommandEventHandler);
      DrawToolArrowCommand = new MessageCommand(MainToolbarCommand.DrawToolArrow, MainToolbarCommandEventHandler);
      TextCommand = new MessageCommand(MainToolbarCommand.Text, MainToolbarCommandEventHandler);
      LineCommand = new MessageCommand(MainToolbarCommand.Line, MainToolbarCommandEventHandler);
      ArrowCommand = new MessageCommand(MainToolbarCommand.Arrow, MainToolbarCommandEventHandler);
      RectangleCommand = new MessageCommand(MainToolbarCommand.Rectangle, MainToolbarCommandEventHandler);
      EllipseCommand = new MessageCommand(MainToolbarCommand.Ellipse, MainToolbarCommandEventHandler);
      FreeHandCommand = new MessageCommand(MainToolbarCommand.FreeHand, MainToolbarCommandEventHandler);
      AutoNumberCommand = new MessageCommand(MainToolbarCommand.AutoNumber, MainToolbarCommandEventHandler);
      AutoWindowLevelCommand = new MessageCommand(MainToolbarCommand.AutoWindowLevel, MainToolbarCommandEventHandler);
      WindowLevelCommand = new MessageCommand(MainToolbarCommand.WindowLevel, MainToolbarCommandEventHandler);
      ScaleCommand = new MessageCommand(MainToolbarCommand.Scale, MainToolbarCommandEventHandler);
      SharpenCommand = new MessageCommand(MainToolbarCommand.Sharpen, MainToolbarCommandEventHandler);
      InvertCommand = new MessageCommand(MainToolbarCommand.Invert, MainToolbarCommandEventHandler);
      FlipCommand = new MessageCommand(MainToolbarCommand.Flip, MainToolbarCommandEventHandler);
      RotateCommand = new MessageCommand(MainToolbarCommand.Rotate, MainToolbarCommandEventHandler);
      PreviewCommand = new MessageCommand(MainToolbarCommand.Preview, MainToolbarCommandEventHandler);
      ScrapbookCommand = new MessageCommand(MainToolbarCommand.Scrapbook, MainToolbarCommandEventHandler);
      ScrapbookArrowCommand = new MessageCommand(MainToolbarCommand.ScrapbookArrow, MainToolbarCommandEventHandler);
      KeyImagesCommand = new MessageCommand(MainToolbarCommand.KeyImages, MainToolbarCommandEventHandler);
      TeachingFilesCommand = new MessageCommand(MainToolbarCommand.TeachingFiles, MainToolbarCommandEventHandler);
      ScoutCommand = new MessageCommand(MainToolbarCommand.Scout, MainToolbarCommandEventHandler);
      ScoutArrowCommand = new MessageCommand(MainToolbarCommand.ScoutArrow, MainToolbarCommandEventHandler);
      ManagerCommand = new MessageCommand(MainToolbarCommand.Manager, MainToolbarCommandEventHandler);
      QuitCaseCommand = new MessageCommand(MainToolbarCommand.QuitCase, MainToolbarCommandEventHandler);
      NextCaseCommand = new MessageCommand(MainToolbarCommand.NextCase, MainToolbarCommandEventHandler);
      TCECommand = new MessageCommand(MainToolbarCommand.TCE, MainToolbarCommandEventHandler);
      MIRCBrowserCommand = new MessageCommand(MainToolbarCommand.MIRCBrowser, MainToolbarCommandEventHandler);
      SmallCommand = new MessageCommand(MainToolbarCommand.Small, MainToolbarCommandEventHandler);
      MediumCommand = new MessageCommand(MainToolbarCommand.Medium, MainToolbarCommandEventHandler);
      LargeCommand = new MessageCommand(MainToolbarCommand.Large, MainToolbarCommandEventHandler);
      ExtraLargeCommand = new MessageCommand(MainToolbarCommand.ExtraLarge, MainToolbarCommandEventHandler);
    }

    /// <summary>
    /// Arrow buttons open their drop-down menu below them; other buttons send their command; menu
    /// items send their header and the name of their menu. Any other sender is ignored.
    /// </summary>
    private void MainToolbarCommandEventHandler(MainToolbarCommand documentCommand, Object sender) {
      // MessageCommand passes on whatever the view gives as the command parameter. Only Button and
      // MenuItem are handled, so a binding that passes something else, or nothing, makes the click
      // do nothing.
      if (sender is Button) {
        var button = sender as Button;
        // Relies on the enum's declared order: every MainToolbarCommand from ChooseLayoutDownArrow
        // through ScoutArrow inclusive counts as an arrow. Adding or moving an enum member can
        // move it into or out of this range, which changes whether its button opens a menu or
        // sends a command.
        if (documentCommand >= MainToolbarCommand.ChooseLayoutDownArrow && documentCommand <= MainToolbarCommand.ScoutArrow) {
          // An arrow button without a ContextMenu does nothing at all, because the return below
          // still runs, so its command is never sent to the host.
          if (button.ContextMenu != null) {
            // Placement is set on each click so that the menu drops below the pressed button
            // rather than opening at the mouse point.
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;
          }
          return;
        }
        // With no subscriber the command is dropped silently; it is not queued or retried.
        if (DocumentCommandEvent != null) {
          DocumentCommandEvent(documentCommand);
        }
        return;
      }
      if (sender is MenuItem) {
        var menuItem = sender as MenuItem;
        // A MenuItem placed directly in a ContextMenu has that menu as its Parent. An item in a
        // submenu has its parent MenuItem instead, so the cast gives null and an empty menu name
        // is sent.
        var menu = menuItem.Parent as ContextMenu;
        if (MenuCommandEvent != null) {
          // Header must be set, because a null Header throws on ToString.
          MenuCommandEvent(menuItem.Header.ToString(), menu == null ? string.Empty : menu.Name, documentCommand);
        }
      }
    }

    /// <summary>
    /// Stores the button only: its look does not change, and none of the reset methods ever clear
    /// CurrentButton.
    /// </summary>
    public void SetCurrentButton(Button button) {
      CurrentButton = button;
    }

    /// <summary>
    /// Replaces the reference without clearing the old button's border. ResetButtonHighlight has to
    /// come first, or the old highlight stays on a button that nothing points to any more.
    /// </summary>
    public void SetActiveButton(Button button) {
      ActiveButton = button;
    }

    /// <summary>
    /// Takes the highlight off the active tool button.
    /// </summary>
    public void ResetButtonHighlight() {
      // Clears the border before dropping the reference. Once ActiveButton is null, a second call
      // does nothing, since the overload ignores null.
      ResetButtonHighlight(ActiveButton);
      ActiveButton = null;
    }

    public void ResetButtonHighlight(Button button) {
      if (button != null) {
        // ClearValue removes only locally set values, so the border falls back to the style or
        // default; a highlight that comes from a style trigger is not removed here.
        button.ClearValue(Control.BorderBrushProperty);
        button.ClearValue(Control.BorderThicknessProperty);
      }
    }

    /// <summary>
    /// Takes the highlight off a window toggle (Manager, Preview, Scout, Scrapbook) when the host
    /// closes its window.
    /// </summary>
    public void ResetWindowButtonHighlight(Button button) {
      // Clears the border of whichever button is passed. ActiveButton is forgotten only when it is
      // that same instance, so closing the Preview window while another tool is active leaves that
      // tool's highlight and reference in place.
      ResetButtonHighlight(button);
      if (button == ActiveButton) {
        ActiveButton = null;
      }
    }
  }
}
