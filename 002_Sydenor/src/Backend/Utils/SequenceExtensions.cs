using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Utils
{
    public static class SequenceExtensions
    {
        /// <summary>
        /// Two null sequences are equal; a null and a non-null one are not; otherwise the items are
        /// compared in order.
        /// </summary>
        public static bool NullableSequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null || second == null)
            {
                return first == null && second == null;
            }

            return first.SequenceEqual(second);
        }

        /// <summary>
        /// Moves the first item that matches to index 0, keeping the order of the others; nothing
        /// changes when none matches.
        /// </summary>
        public static void MoveToFront<T>(this List<T> list, Predicate<T> match)
        {
            var index = list.FindIndex(match);
            if (index <= 0)
            {
                return;
            }
            var item = list[index];
            list.RemoveAt(index);
            list.Insert(0, item);
        }
    }
}
