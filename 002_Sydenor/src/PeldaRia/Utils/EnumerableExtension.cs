/*
 * LINQ-style helpers that compare items with the type's default equality comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PeldaRia.Utils
{
    public static class EnumerableExtension
    {
        /// <summary>
        /// A null sequence counts as empty, and Any stops after one item.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static int IndexOf<T>(this IEnumerable<T> source, T value)
        {
            int index = 0;
            foreach (var item in source)
            {
                // Zero-based index of the first match, or -1 when there is none.
                if (EqualityComparer<T>.Default.Equals(item, value)) return index;
                index++;
            }
            return -1;
        }

        public static bool StartWith<T>(this IEnumerable<T> source, IEnumerable<T> prefix)
        {
            // An empty prefix always matches, and extra source items are ignored. A source shorter
            // than the prefix fails.
            using var items = source.GetEnumerator();
            foreach (var item in prefix)
            {
                if (!items.MoveNext() || !EqualityComparer<T>.Default.Equals(items.Current, item)) return false;
            }
            return true;
        }
    }
}
