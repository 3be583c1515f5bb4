/*
 * Halves a bound double width for Avalonia bindings (e.g. 300.0 becomes 150.0) and works one way
 * only; converting back throws.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia;

namespace ZenvaVan
{
    public class HalfWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double width)
            {
             return width / 2;  
            }
            else {
                // Any value that is not a double, including null, yields 100.
                return 100;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
