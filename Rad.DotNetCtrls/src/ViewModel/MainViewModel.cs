/*
 * Empty MvvmLight view model with no state or behavior of its own.
 */
using System.Windows;

namespace Rad.DotNetCtrls.ViewModel
{
    public class MainViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public MainViewModel()
        {
        }
    }
}
