/*
 * Picks one component out of a bound collection, using the converter parameter as the wanted type;
 * conversion works one way only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

#region

using HUDPClient.ViewModels.Clients.Devices;

#endregion

namespace HUDPClient.ViewModels.Converters
{
    public class ComponentsCollectionToComponentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var components = value as IEnumerable<ComponentViewModel>;
            var componentType = parameter as Type;
            // Matching is on the exact runtime type, so subclasses do not match. A parameter that
            // is not a Type, or a value that is not such a collection, yields null.
            var component = components?.FirstOrDefault(c => c.GetType() == componentType);
            return component;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
