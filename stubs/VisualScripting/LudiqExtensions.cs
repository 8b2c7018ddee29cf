// Stand-in for Ludiq's (Bolt's base library) collection and conversion extension methods.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ludiq
{
    public static class XCollection
    {
        /// <summary>Adds each item of the range to the collection.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items) collection.Add(item);
        }
    }

    public static class ConversionUtility
    {
        /// <summary>
        /// The value as a T: itself when it already is one, null as T's default, enums from their
        /// name or number, and other simple values (numbers, bools, text) converted.
        /// </summary>
        public static T ConvertTo<T>(this object value)
        {
            if (value is T t) return t;
            if (value == null) return default;
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type.IsEnum)
            {
                return value is string s
                    ? (T)Enum.Parse(type, s, true)
                    : (T)Enum.ToObject(type, value);
            }
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
