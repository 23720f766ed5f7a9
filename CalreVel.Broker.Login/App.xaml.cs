using System.Windows;

namespace CalreVel.Broker.Login
{
    /// <summary>
    /// The start of the login helper: shows MainWindow, which hosts the viewer service.
    /// </summary>
    public partial class App : Application
    {
    }
}
