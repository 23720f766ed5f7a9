using System;
using System.Windows;
using System.Windows.Data;

namespace Rad.DotNetCtrls.Converter {
  /// <summary> Converts a <see cref="bool"/> to <see cref="Visibility"/>, and back.  True becomes
  ///           Visible, and False becomes Collapsed. </summary>
  public class BoolToVisibilityConverter : IValueConverter {
    #region IValueConverter Members

    /// <summary> Converts a value. </summary>
    /// <param name="value">      The value produced by the binding source. </param>
    /// <param name="targetType"> The type of the binding target property. </param>
    /// <param name="param">      The converter parameter to use. </param>
    /// <param name="culture">    The culture to use in the converter. </param>
    /// <exception cref="FormatException">
    /// Thrown when the value is not a <see cref="bool"/>.
    /// </exception>
    /// <returns> A converted value. If the method returns null, the valid null value is used. </returns>
    public object Convert(object value, Type targetType, object param, System.Globalization.CultureInfo culture) {
      // Null or non-bool input throws FormatException instead of falling back to a default
      // visibility.
      if (value is bool == false)
        throw new FormatException();

      // False maps to Collapsed, not Hidden, so the element takes no layout space.
      return (bool)value ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Converts a value.
    /// </summary>
    /// <param name="value"> The value that is produced by the binding target. </param>
    /// <param name="targetType"> The type to convert to. </param>
    /// <param name="param"> The converter parameter to use. </param>
    /// <param name="culture"> The culture to use in the converter. </param>
    /// <returns>
    /// A converted value. If the method returns null, the valid null value is used.
    /// </returns>
    public object ConvertBack(object value, Type targetType, object param, System.Globalization.CultureInfo culture) {
      // Hidden and Collapsed both map back to false. A value that is not a Visibility throws
      // InvalidCastException at the unboxing cast.
      return ((Visibility)value != Visibility.Visible) ? false : true;
    }

    #endregion IValueConverter Members
  }
}
