/*
 * Produces a one-based row number for a ListView item container, for display in a numbering
 * column.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace HUDPClient.ViewModels.Converters
{
    public class ListViewItemIndexConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            ListViewItem item = (ListViewItem)value;
            // `as` gives null when the owning items control is not a ListView, and the next line
            // would then throw.
            ListView listView = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
            // IndexFromContainer is zero-based, so the first row shows 1. For a container the
            // generator does not know it returns -1, which shows as 0.
            Int32 index = listView.ItemContainerGenerator.IndexFromContainer(item) + 1;
            return index;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
