/*
 * Turns a device view model into a multi-line Russian description of its address, serial number,
 * revision and software build time for display. Any other value converts to null.
 */
using HUDPClient.ViewModels.Clients.Devices;
using System;
using System.Globalization;
using System.Windows.Data;

namespace HUDPClient.ViewModels.Converters
{
    public class DeviceToDescStringConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value is DeviceViewModel device)
            {
                // Lines are joined with \n and the last line has none. The culture argument of the
                // binding is not passed on, so String.Format uses the thread's current culture.
                return
						String.Format("Адрес устройства: {0}\n", device.Address) +
                        String.Format("Серийный номер: {0}\n", device.SerialNumber) +
                        "Ревизия: " + device.DeviceRevisionString + "\n" +
                        String.Format("Дата сборки ПО: {0:yyyy.MM.dd HH:mm:ss}", device.BuildDateTime);
            }

            return null;
        }
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
