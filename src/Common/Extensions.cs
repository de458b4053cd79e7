using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace CaldeDor.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Fixed width with every tick, so timestamps sort in time order as text and read back to
        /// the same DateTime.
        /// </summary>
        public const string TimestampFormat = "yyyy-MM-dd'T'HH:mm:ss.fffffff";

        public static string ToTimestamp(this DateTime date)
        {
            return date.ToString(TimestampFormat, CultureInfo.InvariantCulture);
        }
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// The elements of a collection, or null for a single value; a string is a single value.
        /// </summary>
        public static IEnumerable<object> AsObjectsCollection(this object o)
        {
            var collection = o as IEnumerable;
            return collection == null || o is string ? null : collection.Cast<object>().ToList();
        }

        public static string SerializeToJson(this IEnumerable<string> values)
        {
            return JsonSerializer.Serialize(values.ToArray());
        }

        public static HashSet<T> ToSet<T>(this IEnumerable<T> values, IEqualityComparer<T> comparer)
        {
            return new HashSet<T>(values, comparer);
        }
    }
}
