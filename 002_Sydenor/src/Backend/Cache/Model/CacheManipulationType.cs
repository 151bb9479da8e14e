/*
 * Lists the kinds of state change that a cache manipulation job can request.
 */
using UnityEngine.Assertions;

namespace Sydenor.Backend.Cache.Model
{
    internal enum CacheManipulationType
    {
        DeleteItem,
        CleanUnused,
        CheckAndClearOverSize,
        DeleteAll,
        InvalidateAll,
        InvalidateItem,
        AddOrUpdateItem
    }
}
