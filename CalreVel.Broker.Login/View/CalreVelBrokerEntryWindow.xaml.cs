using System.Windows;
using CalreVel.Broker.Login.ViewModel;

namespace CalreVel.Broker.Login.View
{
    /// <summary>
    /// The server entry dialog MainWindow shows when no broker server is configured; its view model
    /// saves the host and port and closes it.
    /// </summary>
    public partial class CalreVelBrokerEntryWindow : Window
    {
        public CalreVelBrokerEntryWindow()
        {
            InitializeComponent();
            DataContext = new CalreVelBrokerEntryViewModel(this);
            Loaded += (sender, e) => (DataContext as CalreVelBrokerEntryViewModel).CanFocusHostName = true;
        }
    }
}
