using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Rad.DotNetCtrls.Message;
using Rad.DotNetCtrls.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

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

        /// <summary>
        /// Numeric prompts take digits, and a header prompt one decimal point; a value typed past
        /// the prompt's limits is replaced with the limit.
        /// </summary>
        private void NumericValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            PromptHeaderViewModel header = (sender as FrameworkElement).DataContext as PromptHeaderViewModel;
            QueryCriteriaViewModel criteria = (sender as FrameworkElement).DataContext as QueryCriteriaViewModel;
            if (e.Text == ".")
                e.Handled = header == null || !header.AllowDecimal(e);
            else if (!e.Text.All(char.IsDigit))
                e.Handled = true;
            else
                e.Handled = header != null ? header.UpdateNumericValue(e) : criteria.UpdateNumericValue(e);
        }

        /// <summary>
        /// An emptied editor clears its value; a header date is kept within its limits.
        /// </summary>
        private void Value_LostFocus(object sender, RoutedEventArgs e)
        {
            string text = sender is DatePicker ? (sender as DatePicker).Text : (sender as TextBox).Text;
            PromptHeaderViewModel header = (sender as FrameworkElement).DataContext as PromptHeaderViewModel;
            if (header != null)
                header.Validate(text);
            else
                ((sender as FrameworkElement).DataContext as QueryCriteriaViewModel).Validate(text);
        }
    }
}
