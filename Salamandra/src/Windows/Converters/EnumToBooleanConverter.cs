using System;
using System.Globalization;
using System.Windows.Data;

namespace Salamandra.Windows.Converters
{
    /// <summary>
    /// Checks a radio button when the bound enum value equals its ConverterParameter; checking it
    /// sets that value, unchecking sets nothing.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return Equals(value, parameter);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is true ? parameter : Binding.DoNothing;
        }
    }
}
