using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Exceptions;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.Sort;
using NLog;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Sys;
using Sydenor.UI;
using Sydenor.UI.Screens;
using PeldaRia.Analytics;

namespace Sydenor.Backend.ContentProvider
{
    /// <summary>
    /// Base class of the content sub-providers. See derived classes for implementations.
    /// </summary>
    public abstract class SubContentProvider : EventAggregatorSubscriber, IContentProvider
    {
        /// <summary>
        /// Keyed with SupportedAddressableComparer, so most addresses match by screen alone.
        /// Dashboard and swimlane detail addresses must also match their parameters.
        /// </summary>
        private readonly ConcurrentDictionary<IAddressable, Func<IAddressable, bool, System.Threading.CancellationToken, Task<IContentContainer>>> 
            supportedContainers = new ConcurrentDictionary<IAddressable, Func<IAddressable, bool, System.Threading.CancellationToken, Task<IContentContainer>>>(new SupportedAddressableComparer());

        private readonly ConcurrentDictionary<IAddressable, Func<IAddressable, ILoadMoreContext, System.Threading.CancellationToken, Task<IReadOnlyList<IContentContainer>>>>
            supportedDynamicContent = new ConcurrentDictionary<IAddressable, Func<IAddressable, ILoadMoreContext, System.Threading.CancellationToken, Task<IReadOnlyList<IContentContainer>>>>
                (new SupportedAddressableComparer());
        
        protected static readonly ILogger Log = global::PeldaRia.Logging.SydenorLogger.GetLogger();
        
        private static bool DebugLog => Settings.AppConfig.DebugLog.DebugContentProviders && Log.IsDebugEnabled;
        /// <summary>
        /// Null when there is no UI controller or no screen stack.
        /// </summary>
        protected static IScreenAddress CurrentAddress => UI.UIController.Instance is var controller && controller != null ? controller.ScreenStack?.CurrentAddress : null;


        /// <summary>
        /// Called from InitializeContentProvider. Implementations register through
        /// AddContainerSupport and AddLoadMoreSupport.
        /// </summary>
        protected abstract void SetSupportedContent();
        
        /// <summary>
        /// Calling this again reruns SetSupportedContent. Registrations under equal keys replace
        /// the earlier ones.
        /// </summary>
        public virtual Task<bool> InitializeContentProvider(System.Threading.CancellationToken ct = default)
        {
            SetSupportedContent();
            return Task.FromResult(true);
        }

        public virtual async Task<IContentContainer> GetContentContainerAsync(IAddressable address, bool forceLoad = false,
                                                                              System.Threading.CancellationToken ct = default)
        {
            // Throwing here lets MainContentProvider move on to the next provider.
            if (!supportedContainers.TryGetValue(address, out var supportedFunc))
            {
                throw new ContentAddressNotSupportedException(this, address);
            }

            return await supportedFunc(address, forceLoad, ct);
        }

        public virtual async Task<IReadOnlyList<IContentContainer>> LoadMoreAsync(IAddressable        address, ILoadMoreContext loadMore,
                                                                                  System.Threading.CancellationToken ct = default)
        {
            if (!supportedDynamicContent.TryGetValue(address, out var supportedFunc))
            {
                throw new ContentAddressNotSupportedException(this, address);
            }
            return await supportedFunc(address, loadMore, ct);
        }

        protected void AddContainerSupport(IAddressable address,
                                           Func<IAddressable, bool, System.Threading.CancellationToken, Task<IContentContainer>> fetchFunc)
        {
            // A later registration for an equal address replaces the earlier fetch function.
            supportedContainers.AddOrUpdate(address, fetchFunc, (_, _) => fetchFunc);
        } 
        
        protected void AddLoadMoreSupport(IAddressable address,
                                          Func<IAddressable, ILoadMoreContext, System.Threading.CancellationToken, Task<IReadOnlyList<IContentContainer>>> fetchFunc)
        {
            supportedDynamicContent.AddOrUpdate(address, fetchFunc, (_, _) => fetchFunc);
        }
        
        /// <summary>
        /// One fetch function serves every listed address. With no addresses, nothing is
        /// registered.
        /// </summary>
        protected void AddLoadMoreSupport(Func<IAddressable, ILoadMoreContext, System.Threading.CancellationToken, Task<IReadOnlyList<IContentContainer>>> fetchFunc, params IAddressable[] addresses)
        {
            foreach (var address in addresses)
            {
                AddLoadMoreSupport(address, fetchFunc);
            }
        }
        
        protected SubContentProvider() : base(null, true)
        {
        }

        /// <summary>
        /// Accepts only swimlane detail addresses. The slug comes from the swimlane-id parameter,
        /// and the data task is awaited only after the address check passes.
        /// </summary>
        protected static async Task<CollectionDetailContainer> GetSwimLaneDetailAsync(IAddressable address, string title, Task<List<IContentContainer>> dataTask, SwimLanePresentationStyle style = SwimLanePresentationStyle.Medium, bool canLoadMore = false)
        {
            if (!address.IsOfScreen(SwimLaneDetailScreenAddress.Any))
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }
                                    
            var slug      = address.GetParameter("swimlane-id");
            var data      = await dataTask;
            var data_meta = new CollectionMetaData(title, slug: slug,
                                                            tileStyle:style);

            return new CollectionDetailContainer(address, data, data_meta, true, canLoadMore);
        }

        protected void PublishContainerUpdateMessage(params IAddressable[] addressesToSend)
        {
            foreach (var addr in addressesToSend)
            {
                if (DebugLog)
                {
                    Log.Debug("Publishing container update message for address: {Addr}", addr);
                }
                // One message per address, published on a background thread. Nothing is sent when
                // messenger is null.
                messenger?.PublishOnBackgroundThread(new ContainerUpdatedMessage(addr));
            }
        }
    }

    /// <summary>
    /// Comparer is used to address equality for supported content containers for provider.
    /// </summary>
    /// <remarks>
    /// Best suited to address scenarios when some addresses are same if some of their parameters are ignored. 
    /// This enables to map multiple addresses to singular container.
    /// </remarks>
    public class SupportedAddressableComparer : ContentContainerAddress.ParameterLessEqualityComparer
    {
        /// <summary>
        /// The exact-match rules must mirror GetHashCode below, or equal keys would land in
        /// different buckets.
        /// </summary>
        public override bool Equals(IAddressable x, IAddressable y)
        {
            var isBasicEqual = base.Equals(x, y);
            //some addresses require exact parameter match to refer same container - ignore parameters defined by parameter less comparer in case of those addresses
            if (x is DashboardScreenAddress xDashboard && y is DashboardScreenAddress yDashboard)
            {
                return isBasicEqual && xDashboard.Parameters.Equals(yDashboard.Parameters);
            }

            // Both addresses must be swimlane detail addresses. If only one is, the basic
            // comparison applies.
            if (x != null && x.IsOfScreen(SwimLaneDetailScreenAddress.Any) && y != null && y.IsOfScreen(SwimLaneDetailScreenAddress.Any))
            {
                return isBasicEqual && x.Parameters.Equals(y.Parameters);
            }

            return isBasicEqual;
        }

        public override int GetHashCode(IAddressable obj)
        {
            var basicHash = base.GetHashCode(obj);
            if (obj is DashboardScreenAddress dashboardAddress)
            {
                return HashCode.Combine(basicHash, dashboardAddress.Parameters.GetHashCode());
            }

            if (obj.IsOfScreen(SwimLaneDetailScreenAddress.Any))
            {
                return HashCode.Combine(basicHash, obj.Parameters.GetHashCode());
            }

            return basicHash;
        }
    }
}
