/*
 * Converts to true when the bound value differs from the converter parameter, and to false when
 * they are equal.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace HUDPClient.ViewModels.Converters
{
    public class NotEqualityToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If either side is null the result is true, so a missing value counts as not equal.
            // Equality is decided by the parameter's Equals, so a string parameter never equals a
            // boxed enum.
            if (parameter != null && value != null)
            {
                return !parameter.Equals(value);
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
