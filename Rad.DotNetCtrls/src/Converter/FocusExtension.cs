/*
 * Adds an attached IsFocused property so that a binding can move keyboard focus. The change
 * callback acts only when the new value is true and the element is Visible.
 */
using Rad.DotNetCtrls.View;
using System.Windows;

namespace Rad.DotNetCtrls.Converter
{
    public static class FocusExtension
    {
        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        public static readonly DependencyProperty IsFocusedProperty =
             DependencyProperty.RegisterAttached(
              "IsFocused", typeof(bool), typeof(FocusExtension),
                  new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uie = (UIElement)d;
            // WPF raises the callback only on a real change, so a value that is already true has
            // to go false and then true again to take focus once more.
            if ((bool)e.NewValue)
            {
                if (uie.Visibility == Visibility.Visible)
                {
                    uie.Focus(); // Don't care about false values.
                    // DateTimePickerEx gets an extra SetFocus call after the plain Focus.
                    if (uie is DateTimePickerEx)
                    {
                        (uie as DateTimePickerEx).SetFocus();
                    }
                }
            }
        }
    }
}
