using Rad.DotNetCtrls.ViewModel;
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace Rad.DotNetCtrls.Message {

  /// <summary>
  /// Command with a parameter for Stack Toollbar Command
  /// </summary>
  [ComVisible(false)]
  public class MessageCommand : ICommand {
    /// <summary>
    /// A given constructor sets only one of these two properties. The other stays at its enum
    /// default.
    /// </summary>
    public StackToolbarCommand StackToolbarCommand { get; set; }
    public MainToolbarCommand MainToolbarCommand { get; set; }
    public event Action<StackToolbarCommand, object> StackToolbarCommandEvent = null;
    public event Action<MainToolbarCommand, object> MainToolbarCommandEvent = null;

    /// <summary>
    /// Null means the command can always execute.
    /// </summary>
    protected readonly Predicate<object> _canExecute;

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageCommand"/> class.
    /// </summary>
    /// <param name="radiologyCommand"> The DocumentCommadcommand. </param>
    /// <param name="handler">    The handler. </param>
    public MessageCommand(StackToolbarCommand radiologyCommand, Action<StackToolbarCommand, object> handler) {
      this.StackToolbarCommand = radiologyCommand;
      this.StackToolbarCommandEvent += handler;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageCommand"/> class.
    /// </summary>
    /// <param name="documentCommand"> The DocumentCommadcommand. </param>
    /// <param name="handler">    The handler. </param>
    public MessageCommand(StackToolbarCommand documentCommand, Action<StackToolbarCommand, object> handler, Predicate<object> canExecute) {
      this.StackToolbarCommand = documentCommand;
      this.StackToolbarCommandEvent += handler;
      this._canExecute = canExecute;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageCommand"/> class.
    /// </summary>
    /// <param name="radiologyCommand"> The DocumentCommadcommand. </param>
    /// <param name="handler">    The handler. </param>
    public MessageCommand(MainToolbarCommand radiologyCommand, Action<MainToolbarCommand, object> handler) {
      this.MainToolbarCommand = radiologyCommand;
      this.MainToolbarCommandEvent += handler;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageCommand"/> class.
    /// </summary>
    /// <param name="documentCommand"> The DocumentCommadcommand. </param>
    /// <param name="handler">    The handler. </param>
    public MessageCommand(MainToolbarCommand documentCommand, Action<MainToolbarCommand, object> handler, Predicate<object> canExecute) {
      this.MainToolbarCommand = documentCommand;
      this.MainToolbarCommandEvent += handler;
      this._canExecute = canExecute;
    }

    /// <summary>
    /// Defines the method that determines whether the command can execute in its current state.
    /// </summary>
    /// <param name="parameter"> Data used by the command.  If the command does not require data to be
    ///                          passed, this object can be set to <see langword="null" />. </param>
    /// <returns> <see langword="true" /> if this command can be executed; otherwise, <see
    ///           langword="false" />. </returns>
    public bool CanExecute(object parameter) {
      // Without a predicate the command is always enabled.
      return _canExecute == null || _canExecute(parameter);
    }

    /// <summary>
    ///  Occurs when changes occur that affect whether or not the command should execute.
    /// </summary>
    public event EventHandler CanExecuteChanged {
      // Forwarding to CommandManager.RequerySuggested lets WPF requery CanExecute on its own
      // triggers. There is no way to raise the event for this command alone.
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    /// <summary>
    /// Defines the method to be called when the command is invoked.
    /// </summary>
    /// <param name="parameter"> Data used by the command.  If the command does not require data to be
    ///                          passed, this object can be set to <see langword="null" />. </param>
    public void Execute(object parameter) {
      // Both events are checked, but each constructor attaches only one handler, so normally only
      // one fires. The WPF CommandParameter is passed as the sender. StackToolbarViewModel's
      // handler acts only when this is the Button or MenuItem itself.
      if (StackToolbarCommandEvent != null) {
        StackToolbarCommandEvent(this.StackToolbarCommand, parameter);
      }
      if (MainToolbarCommandEvent != null) {
        MainToolbarCommandEvent(this.MainToolbarCommand, parameter);
      }
    }
  }
}
