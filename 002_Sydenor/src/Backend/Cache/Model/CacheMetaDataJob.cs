/*
 * Names the kinds of metadata jobs and the interface each job exposes: its kind and a task to
 * await until it completes.
 */
using System;
using System.Threading.Tasks;
using UnityEngine.Assertions;

namespace Sydenor.Backend.Cache.Model
{
    internal enum CacheMetaDataJobType
    {
        AddOrUpdate,
        Delete,
        DeleteItemsAndInvalidateOthers,
        QueryItem,
        Invalidate
    }

    /// <summary>
    /// Cache metadata job.
    /// </summary>
    internal interface ICacheMetaDataJob
    {
        CacheMetaDataJobType Type { get; }

        Task CommonCompletionSourceTask { get; }
    }
}
