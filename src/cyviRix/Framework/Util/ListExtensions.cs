/*
 * Joins items into one comma-separated string without spaces; a null sequence gives null and an
 * empty one an empty string.
 */
using System.Collections.Generic;

namespace cyviRix.Framework.Util
{
    public static class ListExtensions {
        public static string ItemsToString<T>(this IEnumerable<T> items)
        {
            if (items != null)
            {
                return string.Join(",", items);
            }
            return null;
        }
    }
}
