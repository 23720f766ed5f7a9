/*
 * Presents a stack toolbar to a WPF view and reports user actions to a host through two events.
 * Bindable captions and paging flags raise a change notification each time they are set, and the
 * host sets them to refresh the view. Every command object sends its default StackToolbarCommand
 * and its command parameter to one private handler. For a Button, the handler picks the final
 * command from the tooltip and raises StackCommandEvent. For a MenuItem, it raises
 * MenuCommandEvent with the item's header text.
 */
using Rad.DotNetCtrls.Message;
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace Rad.DotNetCtrls.ViewModel {
  /// <summary>
  /// The attribute keeps this type hidden from COM clients even if the assembly is COM visible.
  /// </summary>
  [ComVisible(false)]
  public class StackToolbarViewModel : GalaSoft.MvvmLight.ViewModelBase {
    private string ContextMenuName = string.Empty;
    /// <summary>
    /// Each setter here and below raises PropertyChanged on every assignment, even when the value
    /// is the same. The name string must match the property name exactly or bound controls will not
    /// refresh.
    /// </summary>
    public string StackCaption {
      get { return _StackCaption; }
      set { _StackCaption = value;
        base.RaisePropertyChanged("StackCaption");
      }
    }
    public string NavigationText {
      get { return _NavigationText; }
      set { _NavigationText = value;
        base.RaisePropertyChanged("NavigationText");
      }
    }
    public bool PageDownEnabled {
      get { return _pageDownEnabled; }
      set { _pageDownEnabled = value; 
        base.RaisePropertyChanged("PageDownEnabled");
      }
    }
    public bool PageUpEnabled {
      get { return _pageUpEnabled; }
      set { _pageUpEnabled = value; 
        base.RaisePropertyChanged("PageUpEnabled");
      }
    }
    /// <summary>
    /// Shown as bound text; the host writes the whole string, and this class never builds or parses
    /// it.
    /// </summary>
    public string EcgPageNumberText {
      get { return _ecgPageNumberText; }
      set { _ecgPageNumberText = value; 
        base.RaisePropertyChanged("EcgPageNumberText");
      }
    }
    public bool FirstPageEnabled {
      get { return _firstPageEnabled; }
      set { _firstPageEnabled = value;
        base.RaisePropertyChanged("FirstPageEnabled");
      }
    }
    public bool LastPageEnabled {
      get { return _lastPageEnabled; }
      set { _lastPageEnabled = value;
        base.RaisePropertyChanged("LastPageEnabled");
      }
    }
    public bool PreviousPageEnabled {
      get { return _previousPageEnabled; }
      set { _previousPageEnabled = value;
        base.RaisePropertyChanged("PreviousPageEnabled");
      }
    }
    public bool NextPageEnabled {
      get { return _nextPageEnabled; }
      set { _nextPageEnabled = value;
        base.RaisePropertyChanged("NextPageEnabled");
      }
    }
    /// <summary>
    /// Backing strings start empty rather than null, so bound text shows blank before the host sets
    /// a value.
    /// </summary>
    private string _StackCaption = string.Empty;
    private string _NavigationText = string.Empty;
    private string _ecgPageNumberText = string.Empty;
    /// <summary>
    /// Commands are assigned only in the constructor, so a view binding to them sees the same
    /// instances for the object's lifetime.
    /// </summary>
    public MessageCommand SeriesLayoutCommand { get; private set; }
    public MessageCommand PageUpCommand { get; private set; }
    public MessageCommand PageDownCommand {get; private set;}
    public MessageCommand CloseCommand { get; private set; }
    public MessageCommand SmallCommand { get; private set; }
    public MessageCommand MediumCommand { get; private set; }
    public MessageCommand LargeCommand { get; private set; }
    public MessageCommand ExtraLargeCommand { get; private set; }
    public MessageCommand LinkCommand { get; private set; }
    public MessageCommand CopyAttributesCommand { get; private set; }
    public MessageCommand MarkCommand {get; private set;}
    public MessageCommand UpdateCommand { get; private set; }
    public MessageCommand ReportCommand { get; private set; }
    public MessageCommand StackCommand { get; private set; }
    public MessageCommand CineCommand { get; private set; }
    public MessageCommand GridCommand { get; private set; }
    public MessageCommand ZoomInCommand { get; private set; }
    public MessageCommand ZoomOutCommand { get; private set; }
    public MessageCommand FitHeightCommand { get; private set; }
    public MessageCommand FitWidthCommand { get; private set; }
    public MessageCommand CenterFillCommand { get; private set; }
    public MessageCommand TopLeftCommand { get; private set; }
    public MessageCommand FirstPageCommand { get; private set; }
    public MessageCommand LastPageCommand { get; private set; }
    public MessageCommand PrevPageCommand { get; private set; }
    public MessageCommand NextPageCommand { get; private set; }

    /// <summary>
    /// Raised only for Button senders, carrying the command chosen from the tooltip or the
    /// command's default.
    /// </summary>
    public event Action<StackToolbarCommand> StackCommandEvent;
    /// <summary>
    /// Raised only for MenuItem senders, with the header text instead of a command value.
    /// </summary>
    public event Action<string> MenuCommandEvent;

    /// <summary>
    /// Each command is built with a default StackToolbarCommand. For buttons the handler can
    /// replace it based on the tooltip, so toggling commands such as cine, link, mark and grid only
    /// start from these values.
    /// </summary>
    public StackToolbarViewModel() {
			// The first argument comes back to the handler as documentCommand. It is the value
			// sent when the sender is a Button whose tooltip matches none of the listed strings.
			SeriesLayoutCommand = new MessageCommand(StackToolbarCommand.ChooseLayout, StackToolbarCommandEventHandler);
			PageUpCommand = new MessageCommand(StackToolbarCommand.PageUp, StackToolbarCommandEventHandler);
			PageDownCommand = new MessageCommand(StackToolbarCommand.PageDown, StackToolbarCommandEventHandler);
			CloseCommand = new MessageCommand(StackToolbarCommand.Close, StackToolbarCommandEventHandler);
			SmallCommand = new MessageCommand(StackToolbarCommand.Small, StackToolbarCommandEventHandler);
			MediumCommand = new MessageCommand(StackToolbarCommand.Medium, StackToolbarCommandEventHandler);
			LargeCommand = new MessageCommand(StackToolbarCommand.Large, StackToolbarCommandEventHandler);
			ExtraLargeCommand = new MessageCommand(StackToolbarCommand.ExtraLarge, StackToolbarCommandEventHandler);
			LinkCommand = new MessageCommand(StackToolbarCommand.Link, StackToolbarCommandEventHandler);
			// No tooltip string maps to Copy, so this button sends Copy unless its tooltip matches
			// another listed string.
			CopyAttributesCommand = new MessageCommand(StackToolbarCommand.Copy, StackToolbarCommandEventHandler);
			MarkCommand = new MessageCommand(StackToolbarCommand.Mark, StackToolbarCommandEventHandler);
			// No tooltip string maps to an update value, so this button always sends UpdateOn
			// unless its tooltip happens to match one of the other listed strings.
			UpdateCommand = new MessageCommand(StackToolbarCommand.UpdateOn, StackToolbarCommandEventHandler);
			ReportCommand = new MessageCommand(StackToolbarCommand.Report, StackToolbarCommandEventHandler);
			StackCommand = new MessageCommand(StackToolbarCommand.Stack, StackToolbarCommandEventHandler);
			// Starts as CineStart. The handler switches to CineStop when the button tooltip reads
			// "Stop Cine", so the toggle state is read from the tooltip text.
			CineCommand = new MessageCommand(StackToolbarCommand.CineStart, StackToolbarCommandEventHandler);
			// Toggles like cine. The tooltip "Grid Off" turns this default into ECGGridOff, and
			// "Grid On" keeps ECGGridOn.
			GridCommand = new MessageCommand(StackToolbarCommand.ECGGridOn, StackToolbarCommandEventHandler);
			ZoomInCommand = new MessageCommand(StackToolbarCommand.ZoomIn, StackToolbarCommandEventHandler);
			ZoomOutCommand = new MessageCommand(StackToolbarCommand.ZoomOut, StackToolbarCommandEventHandler);
			FitHeightCommand = new MessageCommand(StackToolbarCommand.FitHeight, StackToolbarCommandEventHandler);
			FitWidthCommand = new MessageCommand(StackToolbarCommand.FitWidth, StackToolbarCommandEventHandler);
			CenterFillCommand = new MessageCommand(StackToolbarCommand.CenterFill, StackToolbarCommandEventHandler);
			TopLeftCommand = new MessageCommand(StackToolbarCommand.TopLeft, StackToolbarCommandEventHandler);
			FirstPageCommand = new MessageCommand(StackToolbarCommand.FirstPage, StackToolbarCommandEventHandler);
			LastPageCommand = new MessageCommand(StackToolbarCommand.LastPage, StackToolbarCommandEventHandler);
			PrevPageCommand = new MessageCommand(StackToolbarCommand.PrevPage, StackToolbarCommandEventHandler);
			NextPageCommand = new MessageCommand(StackToolbarCommand.NextPage, StackToolbarCommandEventHandler);
    }

    private Button ActiveButton = null;
    /// <summary>
    /// All navigation flags start false, so paging buttons stay disabled until the host enables
    /// them.
    /// </summary>
    private bool _pageDownEnabled = false;
    private bool _pageUpEnabled = false;
    private bool _firstPageEnabled = false;
    private bool _lastPageEnabled = false;
    private bool _previousPageEnabled = false;
    private bool _nextPageEnabled = false;

    /// <summary>
    /// sender is the command parameter. Buttons are mapped through their tooltip, menu items pass
    /// their header text, and any other sender type is ignored.
    /// </summary>
    private void StackToolbarCommandEventHandler(StackToolbarCommand documentCommand, Object sender) {
      if (sender is Button) {
        // The button must have a tooltip, because ToString is called on it directly. A tooltip
        // that is not a string is compared by the text its ToString returns.
        var toolTip = (sender as Button).ToolTip.ToString();
        // Tooltips must match these strings exactly, including spelling and case. A tooltip that
        // matches none keeps the command the button was built with, so a toggle button's tooltip
        // has to change when its state flips.
        if (toolTip.CompareTo("Start Cine") == 0) 
          documentCommand = StackToolbarCommand.CineStart; 
        else if (toolTip.CompareTo("Stop Cine") == 0) 
          documentCommand = StackToolbarCommand.CineStop;
        else if (toolTip.CompareTo("Link") == 0) 
          documentCommand = StackToolbarCommand.Link;
        else if (toolTip.CompareTo("UnLink") == 0) 
          documentCommand = StackToolbarCommand.Unlink;
        else if (toolTip.CompareTo("Mark") == 0) 
          documentCommand = StackToolbarCommand.Mark;
        else if (toolTip.CompareTo("Un-Mark") == 0) 
          documentCommand = StackToolbarCommand.UnMark;
        else if (toolTip.CompareTo("Grid On") == 0) 
          documentCommand = StackToolbarCommand.ECGGridOn;
        else if (toolTip.CompareTo("Grid Off") == 0) 
          documentCommand = StackToolbarCommand.ECGGridOff;
        else if (toolTip.CompareTo("Zoom In") == 0) 
          documentCommand = StackToolbarCommand.ZoomIn;
        else if (toolTip.CompareTo("Zoom Out") == 0) 
          documentCommand = StackToolbarCommand.ZoomOut;
        else if (toolTip.CompareTo("Fit Height") == 0) 
          documentCommand = StackToolbarCommand.FitHeight;
        else if (toolTip.CompareTo("Fit Width") == 0) 
          documentCommand = StackToolbarCommand.FitWidth;
        else if (toolTip.CompareTo("Center and Fill") == 0) 
          documentCommand = StackToolbarCommand.CenterFill;
        else if (toolTip.CompareTo("TopLeft") == 0) 
          documentCommand = StackToolbarCommand.TopLeft;
        else if (toolTip.CompareTo("FirstPage") == 0) 
          documentCommand = StackToolbarCommand.FirstPage;
        else if (toolTip.CompareTo("LastPage") == 0) 
          documentCommand = StackToolbarCommand.LastPage;
        else if (toolTip.CompareTo("PrevPage") == 0) 
          documentCommand = StackToolbarCommand.PrevPage;
        else if (toolTip.CompareTo("NextPage") == 0) 
          documentCommand = StackToolbarCommand.NextPage;
        else if (toolTip.CompareTo("Requistion/Report") == 0)
          documentCommand = StackToolbarCommand.Report;

        // With no subscriber the click is dropped.
        if (StackCommandEvent != null) {
          // Example: the cine button, built with CineStart, has the tooltip "Stop Cine", so
          // subscribers receive CineStop. With the tooltip "Pause", which matches nothing, they
          // receive CineStart.
          StackCommandEvent(documentCommand);
        }
        return;
      } 
      // Menu items send their displayed header, not a command, so subscribers match on the label
      // text.
      if (sender is MenuItem) {
        // The header must be set, because ToString is called on it directly. A string header
        // yields its own text, so renaming a menu label changes what subscribers receive.
        string menuHeader = (sender as MenuItem).Header.ToString();
        if (MenuCommandEvent != null) {
          // Example: a menu item with the header "Close" sends the string "Close", not
          // StackToolbarCommand.Close. The command the menu item was bound to is dropped in this
          // branch.
          MenuCommandEvent(menuHeader);
        }
        return;
      }
    }
  }
}
