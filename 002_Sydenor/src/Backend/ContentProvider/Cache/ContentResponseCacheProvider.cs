/*
 * Supplies content containers for an in-memory cache. To resolve a key, it asks the BFF content
 * client for the container at the key's path and parameters.
 */
using System;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Content;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Utils.DateTimeHelper;
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.Backend.ContentProvider.Cache
{
    public class ContentResponseCacheProvider : SimpleInMemoryCacheItemProvider<ContentAddressCacheKey, IContentContainerContractData>
    {
        private readonly IBffContentClient contentClient;
        
        public ContentResponseCacheProvider(IBffContentClient contentClient, ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup)
            : base(currentDateTimeProvider, setup)
        {
            this.contentClient = contentClient ?? throw new ArgumentNullException(nameof(contentClient));
        }

        protected override async Task<IContentContainerContractData> ResolveInternal(ContentAddressCacheKey key, CancellationToken ct)
        {
            // ForceLoad from the key is passed on to the client. Because ForceLoad is also part of
            // Key, a forced request and a normal request for one address produce different keys.
            return await contentClient.GetContentContainerAsync(new ContentAddress {Path = key.Path, Parameters = key.Parameters}, key.ForceLoad, ct);
        }
    }
}
