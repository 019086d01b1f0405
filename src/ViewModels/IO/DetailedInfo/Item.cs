/*
 * An immutable name/value pair shown as a detail row. The DisplayName attributes give its two
 * columns the Russian captions for parameter and value.
 */
using System;
using System.ComponentModel;

namespace HUDPClient.ViewModels.IO.DetailedInfo
{
    public class Item
    {
        [DisplayName("Параметр")]
        public String Name { get; }
        [DisplayName("Значение")]
        public Object Value { get; }

        public Item(String name, Object value)
        {
            Name = name;
            Value = value;
        }
    }
}
