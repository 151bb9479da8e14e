/*
 * Base cache provider for recommendation lists. Each subclass fetches a list for a cache key in
 * ResolveOperation, and this class wraps that list in a BasicCacheItem stamped with the current
 * time. ResolveAsync fetches and then goes through Add, Refresh fetches again for an existing
 * item's id, and Update wraps a list the caller supplies. Add, Refresh and Update each invoke
 * OnCacheChanged with the new item before returning it. All timestamps come from the injected
 * ICurrentDateTimeProvider, so tests can control the clock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Recommendation.Cache
{
	public abstract class BaseRecommendationsCacheItemProvider<T> : BaseCacheItemNotPersistedItemProvider<SydenorCacheStringKey, List<T>>
	{
		/// <summary>
		/// Protected so that subclasses can send their API operations through the same request
		/// manager.
		/// </summary>
		protected readonly HttpRequestManager requestManager;
		private readonly ICurrentDateTimeProvider currentDateTimeProvider;

		/// <summary>
		/// A public delegate field, invoked synchronously on the calling thread; a null value means
		/// there are no listeners, and the null-conditional call skips it.
		/// </summary>
		public Action<ISydenorCacheItem<SydenorCacheStringKey, List<T>>> OnCacheChanged;

		protected BaseRecommendationsCacheItemProvider(
			HttpRequestManager requestManager,
			ICurrentDateTimeProvider currentDateTimeProvider,
			SydenorCacheSetup setup) : base(setup)
		{
			this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));
			this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
		}

		/// <summary>
		/// A failed ResolveOperation propagates its exception, so no item is created and
		/// OnCacheChanged is not raised. On success, Add builds the item and raises the event.
		/// </summary>
		public override async Task<ISydenorCacheItem<SydenorCacheStringKey, List<T>>> ResolveAsync(SydenorCacheStringKey id, CancellationToken ct)
		{
			List<T> resolveResult = await ResolveOperation(id, ct);

			return Add(id, resolveResult);
		}

		/// <summary>
		/// Subclasses map the key to an API call here; every resolve and refresh path goes through
		/// this method.
		/// </summary>
		protected abstract Task<List<T>> ResolveOperation(SydenorCacheStringKey id, CancellationToken ct);

		/// <summary>
		/// The new item is built from the old item's settings by the BasicCacheItem constructor.
		/// Only LastUpdated and LastUsed are set explicitly, both to the same "now".
		/// </summary>
		public override async Task<ISydenorCacheItem<SydenorCacheStringKey, List<T>>> Refresh(ISydenorCacheItem<SydenorCacheStringKey, List<T>> item, CancellationToken ct)
		{
			var resolveResult = await ResolveOperation(item.Id, ct);

			var now = currentDateTimeProvider.GetNow();

			var refreshedItem = new BasicCacheItem<SydenorCacheStringKey, List<T>>(item, resolveResult)
			{
				LastUpdated = now,
				LastUsed = now
			};

			OnCacheChanged?.Invoke(refreshedItem);
		
			return refreshedItem;
		}

		/// <summary>
		/// Does no fetching: it wraps newValue with the old item's settings and sets both
		/// LastUpdated and LastUsed to now.
		/// </summary>
		public override ISydenorCacheItem<SydenorCacheStringKey, List<T>> Update(List<T> newValue, ISydenorCacheItem<SydenorCacheStringKey> oldCacheItem)
		{
			var now = currentDateTimeProvider.GetNow();

			var refreshedItem = new BasicCacheItem<SydenorCacheStringKey, List<T>>(oldCacheItem, newValue)
			{
				LastUpdated = now,
				LastUsed = now
			};

			OnCacheChanged?.Invoke(refreshedItem);
			return refreshedItem;
		}

		/// <summary>
		/// CreatedAt, LastUpdated and LastUsed all get the same "now", and LifeTime and
		/// ValidityTime take the CacheSetup defaults. The apiMetadata argument does not affect the
		/// item.
		/// </summary>
		public override ISydenorCacheItem<SydenorCacheStringKey, List<T>> Add(
			SydenorCacheStringKey id, List<T> newValue,
			ApiOperationResponseMetadata apiMetadata = default)
		{
			var now = currentDateTimeProvider.GetNow();

			var newBasicCache = new BasicCacheItem<SydenorCacheStringKey, List<T>>(new SydenorCacheItemSettings<SydenorCacheStringKey>()
				{
					Id = id,
					CreatedAt = now,
					LastUpdated = now,
					LastUsed = now,
					LifeTime = CacheSetup.DefaultItemLifeTime,
					ValidityTime = CacheSetup.DefaultItemValidityTime
				}, newValue);

			OnCacheChanged?.Invoke(newBasicCache);
			return newBasicCache;
		}
	}
}
