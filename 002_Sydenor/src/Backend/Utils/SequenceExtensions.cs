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
    }
}
