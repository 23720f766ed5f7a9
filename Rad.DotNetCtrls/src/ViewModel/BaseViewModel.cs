/*
 * Base class for view models whose change notices are tied to the dispatcher of the thread that
 * created them. When there is no subscriber the call returns at once; otherwise a call from
 * another thread shows a message box and then throws. A command-related notice also prompts WPF to
 * re-query every command's CanExecute.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Rad.DotNetCtrls.ViewModel
{
    [ComVisible(false)]
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Captured at construction, so the instance must be created on the UI thread whose
        /// bindings it serves.
        /// </summary>
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        protected Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }
        #region INotifyPropertyChanged members
        public void NotifyPropertyChanged(string propertyName, bool isCommandRelated)
        {
            if (PropertyChanged != null)
            {
                // Checked only when a handler exists, so a wrong-thread call before any binding
                // attaches goes unnoticed.
                if (dispatcher != Dispatcher.CurrentDispatcher)
                {
                    MessageBox.Show("Notification is called in the wrong thread.");
                    throw new InvalidOperationException("Notification is called in the wrong thread.");
                }

                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                if (isCommandRelated)
                {
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName, false);
        }

        #endregion
    }
}
