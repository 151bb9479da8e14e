using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.PacePartner.Api;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Route.PacePartner.Cache
{
	/// <summary>
	/// Caches pass responses in file storage, keyed by an escaped request URL. ResolveAsync and
	/// Refresh download through PacePartnerPassApiOperation using the current Cookie, then write
	/// the body through ItemDao. Add and Update write values given by the caller, and Load reads
	/// only what is already stored, with no request. Every write stamps its times from the injected
	/// clock, and the lifetime and validity come from the cache setup.
	/// </summary>
	public class PacePartnerPassCacheItemProvider : BaseFileStorageCacheItemProvider<SydenorCacheStringKey, string>
	{
		private readonly IHttpRequestManager httpRequestManager;

		private readonly ICurrentDateTimeProvider currentDateTimeProvider;

		/// <summary>
		/// Read when each request is made, so it must hold the needed cookie before ResolveAsync or
		/// Refresh runs; by default an empty Cookie header is sent.
		/// </summary>
		public string Cookie { get; set; } = string.Empty;

		public PacePartnerPassCacheItemProvider(IHttpRequestManager httpRequestManager, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup)
			: base(setup, null)
		{
			this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException("currentDateTimeProvider");
			this.httpRequestManager = httpRequestManager ?? throw new ArgumentNullException("httpRequestManager");
		}

		public override async Task<ISydenorCacheItem<SydenorCacheStringKey, string>> ResolveAsync(SydenorCacheStringKey id, CancellationToken ct)
		{
			// A null key or one without a value is rejected before any request is sent.
			if (!(id?.HasValue ?? false))
			{
				throw new ArgumentOutOfRangeException($"Id: {id} is not supported");
			}
			string responseBody = await ResolveInternal(id, ct);
			// A freshly resolved item gets new creation and lifetime settings through Add.
			return Add(id, responseBody);
		}

		public override async Task<ISydenorCacheItem<SydenorCacheStringKey, string>> Refresh(ISydenorCacheItem<SydenorCacheStringKey, string> item, CancellationToken ct)
		{
			// Refresh downloads again unconditionally; item must not be null.
			string responseBody = await ResolveInternal(item.Id, ct);
			DateTimeOffset now = (DateTimeOffset)currentDateTimeProvider.GetNow();
			ItemDao.SaveOrUpdate(item.Id, responseBody);
			// Keeps the existing item's settings, such as its creation time and lifetime, and
			// renews only its update and use times and its validity.
			return new BasicCacheItem<SydenorCacheStringKey, string>(item, responseBody)
			{
				LastUpdated = now,
				LastUsed = now,
				ValidityTime = CacheSetup.DefaultItemValidityTime
			};
		}

		public override ISydenorCacheItem<SydenorCacheStringKey, string> Load(ISydenorCacheItem<SydenorCacheStringKey> itemDef)
		{
			// Returns null for a missing definition, a valueless key or nothing on disk, letting
			// the caller resolve from the network instead.
			if (itemDef == null || !itemDef.Id.HasValue || !ItemDao.Exists(itemDef.Id))
			{
				return null;
			}
			return new BasicCacheItem<SydenorCacheStringKey, string>(itemDef, ItemDao.Get(itemDef.Id));
		}

		public override ISydenorCacheItem<SydenorCacheStringKey, string> Update(string newValue, ISydenorCacheItem<SydenorCacheStringKey> oldCacheItem)
		{
			DateTimeOffset now = (DateTimeOffset)currentDateTimeProvider.GetNow();
			// Like Refresh, but stores a value supplied by the caller instead of downloading one.
			ItemDao.SaveOrUpdate(oldCacheItem.Id, newValue);
			return new BasicCacheItem<SydenorCacheStringKey, string>(oldCacheItem, newValue)
			{
				LastUpdated = now,
				LastUsed = now,
				ValidityTime = CacheSetup.DefaultItemValidityTime
			};
		}

		public override ISydenorCacheItem<SydenorCacheStringKey, string> Add(SydenorCacheStringKey id, string newValue, ApiOperationResponseMetadata apiMetadata = null)
		{
			DateTimeOffset now = (DateTimeOffset)currentDateTimeProvider.GetNow();
			ItemDao.SaveOrUpdate(id, newValue);
			// Starts new settings with all three timestamps equal to now and the default lifetime
			// and validity from the setup.
			return new BasicCacheItem<SydenorCacheStringKey, string>(new SydenorCacheItemSettings<SydenorCacheStringKey>
			{
				Id = id,
				CreatedAt = now,
				LastUpdated = now,
				LastUsed = now,
				LifeTime = CacheSetup.DefaultItemLifeTime,
				ValidityTime = CacheSetup.DefaultItemValidityTime
			}, newValue);
		}

		public override void Delete(ISydenorCacheItem<SydenorCacheStringKey> item)
		{
			// Removes only the stored body; the returned cache item objects are not touched.
			ItemDao.Delete(item.Id);
		}

		private async Task<string> ResolveInternal(SydenorCacheStringKey key, CancellationToken ct)
		{
			// The key holds the URL in escaped form, so for example %2F is turned back into /
			// before the request.
			string requestUrl = Uri.UnescapeDataString(key.Key);
			// ConfigureAwait(false) lets the rest of the method run off the caller's context, such
			// as Unity's main thread.
			return await new PacePartnerPassApiOperation(requestUrl, Cookie, ct).SendAsync(httpRequestManager, QueueId.ServiceRequests).ConfigureAwait(continueOnCapturedContext: false);
		}
	}
}
