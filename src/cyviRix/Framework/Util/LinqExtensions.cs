/*
 * Splits a sequence into consecutive groups of at most maxItems by integer-dividing each index; 7
 * items with maxItems 3 give groups of indices 0–2, 3–5 and 6.
 */
using System.Collections.Generic;
using System.Linq;

namespace cyviRix.Framework.Util
{
    public static class LinqExtensions
    {
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> items, int maxItems)
        {
            return items.Select((item, inx) => new { item, inx })
                        .GroupBy(g => g.inx / maxItems)
                        .Select(s => s.Select(x => x.item));
        }
    }
}
