/*
 * Shows a progress bar only while its value lies strictly between 0 and 100, collapsing it when
 * idle, complete or unbound.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace HUDPClient.ViewModels.Converters
{
    public class ProgressBarValueToVisibilityConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value == null)
                return Visibility.Collapsed;
            // A non-null value must be a boxed Double; a boxed int would make this cast throw.
            Double doubleValue = (Double)value;
            // Both bounds are exclusive: 0 and 100 collapse, while 0.5 or 99.9 are visible.
            return 0 < doubleValue && doubleValue < 100 ? Visibility.Visible : Visibility.Collapsed;
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
