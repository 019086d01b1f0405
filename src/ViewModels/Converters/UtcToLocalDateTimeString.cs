/*
 * Formats a DateTime as local time followed by the machine's current UTC offset for one-way
 * display bindings; any other value becomes an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace HUDPClient.ViewModels.Converters
{
    public class UtcToLocalDateTimeString : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime utcDateTime)) return string.Empty;
            return $"{utcDateTime.ToLocalTime():yyyy.MM.dd HH:mm:ss} ({GetUtcOffsetString()})";
        }
        private string GetUtcOffsetString()
        {
            var utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
            // Whole-hour offsets drop the minutes: +03:00 gives UTC+3, while -03:30 gives
            // UTC-3:30. The sign comes from the whole offset, and the hour and minute parts are
            // made absolute.
            return "UTC"
                   + (utcOffset < TimeSpan.Zero ? "-" : "+") 
                   + (utcOffset.Minutes != 0
                       ? $"{Math.Abs(utcOffset.Hours)}:{Math.Abs(utcOffset.Minutes)}"
                       : Math.Abs(utcOffset.Hours).ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
