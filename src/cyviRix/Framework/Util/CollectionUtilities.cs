/*
 * Null-or-empty checks for non-generic lists and dictionaries; a null reference counts as empty,
 * so callers need no separate null test.
 */
using System.Collections;

namespace cyviRix.Framework.Util
{
    public static class CollectionUtilities
    {
        public static bool IsNullOrEmpty(IList list)
        {
            return list == null || list.Count == 0;
        }

        public static bool IsNullOrEmpty(IDictionary dictionary)
        {
            return dictionary == null || dictionary.Count == 0;
        }
    }
}
