/*
 * Converts a bound value to a Visibility for one-way bindings: only a value whose ToString equals
 * the fixed label is Visible, and anything else, null included, is Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace custom_uninstall.UI.Converter
{
    public class ProblemTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;
            if (value.ToString() == "其他问题")
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Two-way bindings cannot write back through this converter.
            throw new NotSupportedException();
        }
    }
}
