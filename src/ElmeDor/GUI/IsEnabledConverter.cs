/*
 * Multi-binding converter that combines several values into one bool, which is false if any input
 * is false.
 */
using ElmeDor.GUI;
using Avalonia;
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElmeDor.GUI
{
	/// <summary>
	/// Конвертер для IsEnabled в WPF, не имеющий аналога в Avalonia
	/// </summary>
	public class IsEnabledConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Only a boxed false counts, so null, true and non-bool values pass, and an empty list
			// gives true; e.g. [true, null, false] returns false.
			foreach (var value in values)
			{
				var check = value as bool?;
				if (check == false)
					return false;
			}
			return true;
		}
		public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
		{
            // Same rule as the array overload, applied to the list form of the inputs.
            foreach (var value in values)
            {
				var check = value as bool?;
				if (check == false)
					return false;
			}
			return true;
        }

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// Converting back always throws, so the binding can only flow one way.
			throw new NotSupportedException();
		}

    }
}
