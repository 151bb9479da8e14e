/*
 * Separates cache jobs into read queries and state-changing manipulations.
 */
using UnityEngine.Assertions;

namespace Sydenor.Backend.Cache.Model
{
    internal enum CacheJobType
    {
        Query,
        Manipulation
    }
}
