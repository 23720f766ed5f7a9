using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Rad.DotNetCtrls.Message;
using Rad.DotNetCtrls.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace Rad.DotNetCtrls.View
{
    /// <summary>
    /// Interaction logic for DynamicQueryView.xaml
    /// </summary>
    public partial class DynamicQueryView : UserControl
    {
        public DynamicQueryView()
        {
            InitializeComponent();
            this.Loaded += DynamicQueryView_Loaded;
        }

        /// <summary>
        /// On load, null with isAutoFill true hides optional prompts already chosen in single-value
        /// rows from the lists of every multiple-value row.
        /// </summary>
        private void DynamicQueryView_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as DynamicQueryViewModel).UpdateSingleValueCriteria(null, true);
        }
    }
}
