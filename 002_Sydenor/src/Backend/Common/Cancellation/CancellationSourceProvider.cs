/*
 * Hands out CancellationTokenSource objects by path, creating each one on first request and
 * linking it to its parent's token, so the paths form a tree under "root" with fixed operation and
 * user branches. All dictionary access happens under a lock on the dictionary. Cancelling a path
 * cancels its source and, through the links, every source below it; disposing removes the path and
 * its descendants, so later requests build new sources. Timeout sources combine the user branch
 * with a timer source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Sydenor.Backend.Common.Cancellation
{
    /// <summary>
    /// Names a token source by its path from the root, e.g. "root/user/training".
    /// </summary>
    public sealed record TokenSourceDefinition(string Path)
    {
        public TokenSourceDefinition Parent
        {
            get
            {
                var i = Path.LastIndexOf('/');
                // A path without a slash has no parent: "root/user/training" has parent
                // "root/user", whose parent is "root", whose parent is null.
                return i < 0 ? null : new TokenSourceDefinition(Path.Substring(0, i));
            }
        }

        public TokenSourceDefinition GetChildDefinition(string id) => new TokenSourceDefinition(Path + "/" + id);
    }

    public static class CancellationTokenSourceDefinitions
    {
        public static readonly TokenSourceDefinition RootTokenDefinition = new TokenSourceDefinition("root");
        public static readonly TokenSourceDefinition OperationTokenDefinition = RootTokenDefinition.GetChildDefinition("operation");
        public static readonly TokenSourceDefinition UserOperationTokenDefinition = RootTokenDefinition.GetChildDefinition("user");
    }

    /// <summary>
    /// Token sources in a tree: each source is linked to its parent, so cancelling a source cancels
    /// all below it. A cancelled source stays cancelled until it is disposed; the next request
    /// then makes a fresh one.
    /// </summary>
    public class CancellationSourceProvider : ICancellationSourceProvider
    {
        private readonly Dictionary<string, CancellationTokenSource> sources = new Dictionary<string, CancellationTokenSource>();

        public CancellationTokenSource GetRootTokenSource() => Get(CancellationTokenSourceDefinitions.RootTokenDefinition);

        public CancellationTokenSource GetCustomChildRootTokenSource(string id) => Get(CancellationTokenSourceDefinitions.RootTokenDefinition.GetChildDefinition(id));

        public CancellationTokenSource GetOperationTokenSource() => Get(CancellationTokenSourceDefinitions.OperationTokenDefinition);

        public CancellationTokenSource GetUserOperationTokenSource() => Get(CancellationTokenSourceDefinitions.UserOperationTokenDefinition);

        public CancellationTokenSource GetCustomChildUserOperationSource(string id) => Get(CancellationTokenSourceDefinitions.UserOperationTokenDefinition.GetChildDefinition(id));

        public CancellationTokenSource GetCustomChildOperationSource(string id) => Get(CancellationTokenSourceDefinitions.OperationTokenDefinition.GetChildDefinition(id));

        /// <summary>
        /// Created fresh on each call and not kept in the dictionary, so disposing a path doesn't
        /// reach it.
        /// </summary>
        public AggregatedCancellationTokenSource CreateTimeoutChildUserOperationSource(TimeSpan timeout) =>
            new AggregatedCancellationTokenSource(GetUserOperationTokenSource(), new CancellationTokenSource(timeout));

        public void Cancel(TokenSourceDefinition tsId)
        {
            // A path never requested has no source and is left alone; nothing is created just to
            // cancel it.
            lock (sources)
                if (sources.TryGetValue(tsId.Path, out var source))
                    source.Cancel();
        }

        public void CancelAndDispose(TokenSourceDefinition tsId)
        {
            Cancel(tsId);
            Dispose(tsId);
        }

        /// <summary>
        /// Drops the source and the sources below it.
        /// </summary>
        public void Dispose(TokenSourceDefinition tsId)
        {
            lock (sources)
                foreach (var path in sources.Keys.Where(p => p == tsId.Path || p.StartsWith(tsId.Path + "/")).ToList())
                {
                    sources[path].Dispose();
                    sources.Remove(path);
                }
        }

        public void Dispose() => Dispose(CancellationTokenSourceDefinitions.RootTokenDefinition);

        private CancellationTokenSource Get(TokenSourceDefinition definition)
        {
            lock (sources)
            {
                if (sources.TryGetValue(definition.Path, out var source))
                    return source;
                var parent = definition.Parent;
                // The parent is fetched or made first, through a recursive call that re-enters the
                // lock this thread already holds; a new child of a cancelled parent starts out
                // cancelled.
                source = parent == null
                    ? new CancellationTokenSource()
                    : CancellationTokenSource.CreateLinkedTokenSource(Get(parent).Token);
                sources[definition.Path] = source;
                return source;
            }
        }
    }
}
