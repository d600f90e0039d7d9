/*
 * Adds DistinctBy, a lazy filter that yields elements in source order, keeping only the first
 * element for each key.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
    internal static class MoreLinq
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                // Add returns false for a key already seen, e.g. keys 1, 2, 1 yield only the first
                // two elements.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
