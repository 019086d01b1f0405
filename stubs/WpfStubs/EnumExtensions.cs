// Plain stand-in for the maker's helper library, which no registry serves.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Helpers.Enums
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The member's [Description] text, or its name when it has none (or is a flags combination).
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
