using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Utils
{
    public static class IdGenerator
    {
        /// <summary>
        /// An id above every id in use, so a removed rider's id is not handed to a new one while
        /// higher ones are still held.
        /// </summary>
        public static int GenerateId(IEnumerable<int> usedIds) => usedIds.DefaultIfEmpty(0).Max() + 1;
    }
}
