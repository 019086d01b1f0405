/*
 * Colors an LED indicator from an LED glow status: light gray when the status is
 * ApplicationStatusOn, and dark red for null or any other status.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using LedGlowStatuses = HUDP.Common.Packets.Statuses.BPR_2T_LedGlowStatuses;

namespace HUDPClient.ViewModels.Converters
{
    public class LedStatusToBrushConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // The null check runs first so the enum unboxing cast is never tried on null. Any
            // other value, including an undefined numeric status, falls through to dark red.
            return value != null && (LedGlowStatuses)value == LedGlowStatuses.ApplicationStatusOn
                ? Brushes.LightGray
                : Brushes.DarkRed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
