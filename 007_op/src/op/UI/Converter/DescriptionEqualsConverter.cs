using opaccelerlib.Extension;
using System;
using System.Globalization;
using System.Windows.Data;

namespace op.UI.Converter
{
    /// <summary>
    /// True when the bound text is the [Description] of the enum value given as parameter; a control that becomes
    /// true sets that text back (a radio button choosing PcDownloadSetEnum's CurrentSet).
    /// </summary>
    public class DescriptionEqualsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string == ((Enum)parameter).GetDescription();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? ((Enum)parameter).GetDescription() : Binding.DoNothing;
        }
    }
}
