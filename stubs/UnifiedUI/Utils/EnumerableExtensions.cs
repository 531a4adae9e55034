// Stand-in for the DistinctBy of UnifiedUI.Utils: the elements of a sequence with distinct keys, the first of each key kept.
using System;
using System.Collections.Generic;

namespace UnifiedUI.Utils
{
    public static class EnumerableExtensions
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (seen.Add(keySelector(element)))
                    yield return element;
            }
        }
    }
}
