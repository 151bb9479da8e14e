/*
 * Wraps Unity's unused-asset unload in a Task so callers can await it instead of polling the
 * AsyncOperation.
 */
using System.Threading.Tasks;
using UnityEngine;


namespace Sydenor.Utils
{
    public static class ResourcesUtils
    {
        public static Task<AsyncOperation> UnloadUnusedAssetsAsync()
        {
            var tcs = new TaskCompletionSource<AsyncOperation>();

            var ao = Resources.UnloadUnusedAssets();
            // The task completes with the same operation once Unity reports the unload finished.
            ao.completed += (operation) => { tcs.SetResult(operation); };
            return tcs.Task;
        }
    }
}
