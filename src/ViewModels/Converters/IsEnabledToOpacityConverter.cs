/*
 * Maps a Boolean enabled state to an opacity: 1.0 when true and 0.4 when false, so disabled
 * elements appear faded.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace HUDPClient.ViewModels.Converters
{
    public class IsEnabledToOpacityConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or on any non-Boolean value.
            return (Boolean)value ? 1.0 : 0.4;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
