/*
 * Returns the same instance when the read-only list is already a List<T>; otherwise it copies the
 * items into a new list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Common.Extensions
{
    public static class ReadOnlyListExtensions
    {
        public static List<T> ToListIfNeeded<T>(this IReadOnlyList<T> readonlyList)
        {
            return readonlyList as List<T> ?? readonlyList.ToList();
        }
    }
}
