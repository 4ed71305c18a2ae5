/*
 * LINQ helpers for pairing items with their positions, flattening nested structures level by
 * level, and thinning a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENLAVIA.CorePublic
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<(T item, int index)> WithIndex<T>(this IEnumerable<T> self)
           => self.Select((item, index) => (item, index));

        /// <summary>
        /// Applies the selector to the source, then again to each result set, and concatenates
        /// every level. Recursion stops only when a level yields nothing.
        /// </summary>
        public static IEnumerable<T> SelectManyRecursive<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> selector)
        {
            var result = source.SelectMany(selector);
            if (!result.Any())
                return result;
            return result.Concat(result.SelectManyRecursive(selector));
        }

        public static IEnumerable<T> TakeEveryNth<T>(this IEnumerable<T> inputs, int showNth) 
        {
            var counter = 0;
            foreach (var i in inputs)
            {
                // With showNth 3, items at positions 0, 3, 6 and so on pass. Any showNth of 1 or
                // less passes every item.
                if (showNth > 1 && (counter++ % showNth) > 0) continue;
                yield return i;
            }
        }
    }
}
