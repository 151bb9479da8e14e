/*
 * Fetches content containers from the content client through a three-minute, in-memory composite
 * cache and turns each returned contract into a client-side container tree.
 * GetContentContainerAsync reads the cache, or forces a refresh, and rejects addresses the backend
 * flags as unsupported. It then builds containers recursively: composites (page, swim lane, grid,
 * lane detail, collection detail) build their children, and data containers go to the first
 * matching builder in a static list. LoadMoreAsync skips the cache and calls the client directly
 * with token or offset paging. Composites whose metadata allows client-local data take a separate
 * path that mixes in downloaded collection data from the route manager, and incoming messages
 * invalidate cached entries.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Client.Model.Exceptions;
using ArApp.Bff.Model.Content;
using Caliburn.Micro;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.ContentProvider.Cache;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Container.Builder;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.ContentProvider.Exceptions;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Route.RouteCollection.Content.Container;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Sys;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.ContentProvider;

public class BffContentProvider : SubContentProvider,
    IHandle<ContainerUpdatedMessage>,
    IHandle<SelectedLanguageChangedMessage>
{
    /// <summary>
    /// Order matters here: BuildDataContainer takes the first builder whose CanBuild accepts the
    /// entity type, so if two builders accept the same type, the earlier one wins and reordering
    /// changes the result.
    /// </summary>
    private static readonly IContainerBuilder[] Builders = {
        new RouteContainerBuilder(),
        new WorkoutContainerBuilder(),
        new TrainingPlanContainerBuilder(),
        new ControlWorkoutContainerBuilder(),
        new EventContainerBuilder(),
        new EventInvitationContainerBuilder(),
        new TrialChallengeContainerBuilder(),
        new AchievementContainerBuilder(),
        new ChallengeContainerBuilder(),
        new WeeklyGoalsContainerBuilder(),
        new LongTermChallengeContainerBuilder(),
        new RewardContainerBuilder(),
        new GlobalChallengeContainerBuilder(),
        new FriendContainerBuilder(),
        new QuestLogContainerBuilder(),
        new SpecialContainerBuilder()
    };

    private readonly IBffContentClient contentClient;
    private readonly IWorkoutManager workoutManager;
    private readonly IRouteManager routeManager;
    private readonly ISydenorCache<ContentAddressCacheKey, IContentContainerContractData>? contentOutputCache;

    public BffContentProvider(
            IBffContentClient contentClient,
            ICurrentDateTimeProvider dateTimeProvider,
            ISydenorCacheBuilderFactory cacheBuilderFactory,
            IWorkoutManager workoutManager,
            IRouteManager routeManager
        )
    {
        this.contentClient = contentClient;
        this.workoutManager = workoutManager;
        this.routeManager = routeManager;

        // On a cache miss, the ContentResponseCacheProvider fills the cache using the client and
        // the date provider. Entries stay valid for three minutes, are dropped at start-up and are
        // not persisted, so cached content only lives for the running process.
        this.contentOutputCache = cacheBuilderFactory
            .GetCompositeCacheBuilder<ContentAddressCacheKey, IContentContainerContractData>(
                "content-provider-cache",
                setup => new ContentResponseCacheProvider(contentClient, dateTimeProvider, setup))
            .WithDefaultItemTimeValidity(TimeSpan.FromMinutes(3))
            .WithInvalidateDataOnStartUp()
            .WithoutSizeLimitation()
            .WithoutPersisting()
            .BuildComposite();
    }

    public override async Task<IContentContainer> GetContentContainerAsync(
        IAddressable address, bool forceLoad = false,
        CancellationToken ct = default)
    {
        // forceLoad is not a plain refresh switch: it becomes part of the cache key, so forced and
        // normal requests for the same address are cached as separate entries.
        return await GetContentContainerBffAsync(address, forceLoad, ct);
    }
        
    public override async Task<IReadOnlyList<IContentContainer>> LoadMoreAsync(IAddressable address,
        ILoadMoreContext context, CancellationToken ct = default)
    {
        // Paged results do not go through the output cache; every call reaches the client.
        return await LoadMoreBffAsync(contentClient, address, context, ct);
    }
        
    /// <summary>
    /// Intentionally empty: this provider registers no supported content types through this hook.
    /// </summary>
    protected override void SetSupportedContent()
    {
    }

    public override Task<bool> InitializeContentProvider(CancellationToken ct = default)
    {
        // The sync task is not awaited, so base initialization runs and returns without waiting
        // for the workout-of-the-day sync.
        workoutManager.SyncWorkoutOfTheDayAsync(ct).AsyncCall();
        
        return base.InitializeContentProvider(ct);
    }

    private async Task<IContentContainer> GetContentContainerBffAsync(IAddressable address, bool forceLoad = false,
        CancellationToken ct = default)
    {
        IContentContainerContractData apiContainer;
        try
        {
            // The key combines the address with the forceLoad flag, which is why the
            // ContainerUpdatedMessage handler must invalidate both variants.
            var cacheKey = new ContentAddressCacheKey(address, forceLoad);

            // A per-address ShouldSkipCache or the global AlwaysRefreshFromApi bypasses any stored
            // entry. Otherwise GetAsync may return an entry up to three minutes old.
            apiContainer = address.ShouldSkipCache || AppConfig.AlwaysRefreshFromApi
                ? await contentOutputCache!.GetForceRefreshAsync(cacheKey, ct)
                : await contentOutputCache!.GetAsync(cacheKey, ct);
        }
        catch (Exception ex)
        {
            // Only unexpected failures get logged. The bare throw then rethrows the original
            // exception with its stack, so callers see the real network, auth or cancellation
            // error.
            HandleOnFetchExceptions(address, ex);
            throw;
        }
        
        // The backend marks addresses it cannot serve with this marker container, and that marker
        // is turned into the same exception used for build failures below.
        if (apiContainer is AddressNotBffSupportedContainer)
        {
            throw new ContentAddressNotSupportedException(this, address);
        }

        try
        {
            return await BuildContainer(apiContainer, ct);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is let through unchanged so it is not reported as an unsupported
            // address.
            throw;
        }
        catch (Exception ex)
        {
            // Any other build error, such as an unknown entity or composite type, is logged and
            // then reported as an unsupported address, so callers only ever see one exception type
            // for content that cannot be shown.
            Log.Error(ex, "BFF Content provider - Container build failed! [Addr: {Address}, Err: {Error}], " +
                          "InnerError: {InnerError}]", address, ex.Message, ex.InnerException?.Message);
            
            throw new ContentAddressNotSupportedException(this, address);
        }
    }
    
    private async Task<IReadOnlyList<IContentContainer>> LoadMoreBffAsync(IBffContentClient client, IAddressable address,
        ILoadMoreContext context, CancellationToken ct = default)
    {
        // Parameter values are converted with ToString, so non-string values are sent in their
        // textual form.
        var apiAddress = new ContentAddress
        {
            Path = address.Path,
            Parameters = address.Parameters.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToString())
        };

        List<IContentContainerContractData> apiContainers;
        try
        {
            // Token contexts page by continuation token and range contexts by offset, both with a
            // limit. Any other context type throws ArgumentException, which is not in the expected
            // list, so HandleOnFetchExceptions logs it before it is rethrown.
            apiContainers = context switch
            {
                TokenLoadMoreContext tokenLoadMoreContext => await client.LoadMoreAsync(apiAddress,
                    tokenLoadMoreContext.Limit, token: tokenLoadMoreContext.Token, ct: ct),

                RangeLoadMoreContext rangeLoadMoreContext => await client.LoadMoreAsync(apiAddress,
                    rangeLoadMoreContext.Limit, rangeLoadMoreContext.Offset, ct: ct),

                _ => throw new ArgumentException("Unsupported load more context type.", nameof(context))
            };
        }
        catch (Exception ex)
        {
            HandleOnFetchExceptions(address, ex);
            throw;
        }

        // One flagged container rejects the whole batch; partially supported results are never
        // returned.
        if (apiContainers.Any(x => x is AddressNotBffSupportedContainer))
        {
            throw new ContentAddressNotSupportedException(this, address);
        }

        try
        {
            // All containers are built concurrently. Task.WhenAll keeps the results in input
            // order, so the list matches the server order, and the first failing build surfaces
            // its exception here.
            return (await Task.WhenAll(apiContainers.Select(c => BuildContainer(c, ct)))).ToList();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "BFF Content provider - Container build failed! [Addr: {Address}, Err: {Error}]", 
                address, ex.Message);

            throw new ContentAddressNotSupportedException(this, address);
        }
    }


    private async Task<IContentContainer> BuildContainer(IContentContainerContractData container, CancellationToken ct = default)
    {
        // Composites recurse through their children, while data containers are built
        // synchronously. Any other contract type throws, which the callers turn into
        // ContentAddressNotSupportedException.
        return container switch
        {
            ContentCompositeContainerContractData compositeContainer => await BuildCompositeContainer(compositeContainer, ct),
            ContentDataContainerContractData dataContainer => BuildDataContainer(dataContainer),
            _ => throw new ArgumentOutOfRangeException(nameof(container), container, null)
        };
    }

    private async Task<IContentContainer> BuildCompositeContainer(ContentCompositeContainerContractData composite, CancellationToken ct = default)
    {
        // Missing metadata counts as false, so such composites take the server-only path.
        if (composite.MetaData?.CanContainClientLocalData ?? false)
        {
            return await BuildCompositeContainerWithLocalData(composite, ct);
        }
        
        // Every case builds its children through BuildInnerContainers, so nesting depth follows
        // whatever the server returns.
        switch (composite.CompositeContainerType)
        {
            case ContentCompositeContainerType.Page:
                var pageAddress = new ContentContainerAddress(composite.Address);
                var innerContainers = await BuildInnerContainers(composite, ct);
                return new PageCompositeContentContainer(pageAddress,
                    innerContainers,
                    ContentContainerFactory.ToMetaData(composite.MetaData));
            
            case ContentCompositeContainerType.SwimLane:
                var swimLaneAddress = new ContentContainerAddress(composite.Address);
                var swimLaneTitle = composite.MetaData?.Title;
                var swimLaneDescription = composite.MetaData?.Description;
                // Without metadata, the swim lane falls back to the Regular presentation style.
                var swimLanePresentationStyle = composite.MetaData is not null
                    ? ContentContainerFactory.ToPresentationStyle(composite.MetaData.PresentationStyle)
                    : SwimLanePresentationStyle.Regular;

                var swimLaneContainers = await BuildInnerContainers(composite, ct);
                return ContentContainerFactory
                    .CreateSwimLane(
                        swimLaneAddress, swimLaneTitle, swimLaneDescription, swimLanePresentationStyle,
                        swimLaneContainers, composite.Preload, composite.CanLoadMore,
                        composite.MetaData?.FloatingBackgroundUrl);

            case ContentCompositeContainerType.Grid:
                var gridAddress = new ContentContainerAddress(composite.Address);
                // The grid's text argument is taken from the metadata Title; the metadata
                // Description is not used for grids.
                var gridDescription = composite.MetaData?.Title;
                var gridPresentationStyle = composite.MetaData is not null
                    ? ContentContainerFactory.ToPresentationStyle(composite.MetaData.PresentationStyle)
                    : SwimLanePresentationStyle.Regular;
                var gridContainers = await BuildInnerContainers(composite, ct);
                return ContentContainerFactory
                    .CreateGrid(
                        gridAddress, gridDescription, gridPresentationStyle,
                        gridContainers, composite.Preload, composite.CanLoadMore,
                        composite.MetaData?.AppActionUrl is not null
                            ? new RemoteAppAction(composite.MetaData.AppActionUrl)
                            : null);

            case ContentCompositeContainerType.SwimLaneLaneDetail:
                var swimLaneDetailAddress = new ContentContainerAddress(composite.Address);
                var swimLaneDetailTitle = composite.MetaData?.Title;
                var swimLaneDetailContainers = await BuildInnerContainers(composite, ct);
                return ContentContainerFactory
                    .CreateSwimLaneLaneDetail(swimLaneDetailAddress, swimLaneDetailTitle, swimLaneDetailContainers,
                        ContentContainerFactory.ToPresentationStyle(composite.MetaData), composite.CanLoadMore);
            case ContentCompositeContainerType.CollectionDetail:
                var collectionAddress = new ContentContainerAddress(composite.Address);
                var collectionContainers = await BuildInnerContainers(composite, ct);
                return ContentContainerFactory
                    .CreateCollectionDetail(collectionAddress, collectionContainers, composite.MetaData,
                        composite.CanLoadMore);

            default:
                // Any composite type not listed above ends here and is reported upstream as an
                // unsupported address.
                throw new ArgumentOutOfRangeException(nameof(composite.CompositeContainerType),
                    composite.CompositeContainerType,
                    $"The composite container type {composite.CompositeContainerType} is not supported!");
        }
    }

    private static IContentContainer BuildDataContainer(ContentDataContainerContractData dataContainer)
    {
        // Example: if a data container's entity type is accepted by both the route builder and a
        // later builder, the route builder is used. If no builder accepts it, the
        // ArgumentOutOfRangeException below is thrown.
        var builder = Builders.FirstOrDefault(b => b.CanBuild(dataContainer.EntityType));

        if (builder != null)
        {
            return builder.Build(dataContainer);
        }

        throw new
            ArgumentOutOfRangeException(nameof(dataContainer.EntityType),
                dataContainer.EntityType, $"The entity type is not supported for content container! " +
                                          $"[Entity: {dataContainer.EntityType}, " +
                                          $"ContainerType: {dataContainer.DataContainerType}]");
    }

    private async Task<List<IContentContainer>?> BuildInnerContainers(ContentCompositeContainerContractData composite, CancellationToken ct = default)
    {
        // A missing Containers collection yields null rather than an empty list, and that null is
        // passed on to the composite constructors. Children are built concurrently with their
        // order preserved.
        return composite.Containers != null
                    ? (await Task.WhenAll(composite.Containers.Select(c => BuildContainer(c, ct)))).ToList()
                    : null;
    }
    
    private static void HandleOnFetchExceptions(IAddressable address, Exception ex)
    {
        // These are treated as expected runtime failures (cancellation, rejected OAuth2 grant,
        // HTTP, timeout and API errors) and are not logged. Callers rethrow in every case, so this
        // method only decides about logging.
        if (ex is TaskCanceledException || 
            ex is OperationCanceledException || 
            ex is OAuth2InvalidGrantException ||
            ex is HttpRequestException ||
            ex is TimeoutException ||
            ex is BffApiErrorException)
        {
            return;
        }
        
        Log.Error(ex, "BFF Content provider - Content fetch failed! [Addr: {Address}, Err: {Error}, " +
                      "InnerError: {InnerError}]",
            address, ex.Message, ex.InnerException?.Message);
    }
    
    /// <summary>
    /// Mirrors BuildCompositeContainer, but pages gain a downloaded-collection tile and collection
    /// details are served from the route manager instead of the server's children.
    /// </summary>
    private async Task<IContentContainer> BuildCompositeContainerWithLocalData(ContentCompositeContainerContractData composite, CancellationToken ct = default)
    {
        switch (composite.CompositeContainerType)
        {
            case ContentCompositeContainerType.Page:
                var pageAddress = new ContentContainerAddress(composite.Address);
                var innerContainers = await BuildInnerContainers(composite, ct);
                // The local tile is built after the server children, so it is appended at the end
                // of the page.
                var localDownloadedContainersPage = await BuildInnerLocalDownloadedCollectionContainers(composite, ct);
                
                if (localDownloadedContainersPage is not null)
                {
                    // When the server sends no children, an empty list is used so the tile becomes
                    // the only child. Example: 3 server children plus the tile give 4 containers,
                    // with the tile last.
                    if (innerContainers is null)
                    {
                        innerContainers = new List<IContentContainer>();
                    }
                    
                    innerContainers = innerContainers.Concat(localDownloadedContainersPage ?? new List<IContentContainer>()).ToList();
                }
               
                return new PageCompositeContentContainer(pageAddress, innerContainers,
                    ContentContainerFactory.ToMetaData(composite.MetaData));
            
            case ContentCompositeContainerType.Grid:
                var gridAddress = new ContentContainerAddress(composite.Address);
                var gridTitle = composite.MetaData?.Title;
                var gridPresentationStyle = composite.MetaData is not null
                    ? ContentContainerFactory.ToPresentationStyle(composite.MetaData.PresentationStyle)
                    : SwimLanePresentationStyle.Regular;
                
                var gridContainers = await BuildInnerContainers(composite, ct);
                
                return ContentContainerFactory
                    .CreateGrid(
                        gridAddress, gridTitle, gridPresentationStyle,
                        gridContainers, composite.Preload, composite.CanLoadMore,
                        composite.MetaData?.AppActionUrl is not null
                            ? new RemoteAppAction(composite.MetaData.AppActionUrl)
                            : null);
            
            case ContentCompositeContainerType.SwimLane:
                var swimLaneAddress = new ContentContainerAddress(composite.Address);
                var swimLaneTitle = composite.MetaData?.Title;
                var swimLaneDescription = composite.MetaData?.Description;
                var swimLanePresentationStyle = composite.MetaData is not null
                    ? ContentContainerFactory.ToPresentationStyle(composite.MetaData.PresentationStyle)
                    : SwimLanePresentationStyle.Regular;

                var swimLaneContainers = await BuildInnerContainers(composite, ct);
                return ContentContainerFactory
                    .CreateSwimLane(
                        swimLaneAddress, swimLaneTitle, swimLaneDescription, swimLanePresentationStyle,
                        swimLaneContainers, composite.Preload, composite.CanLoadMore,
                        composite.MetaData?.FloatingBackgroundUrl);
            
            case ContentCompositeContainerType.SwimLaneLaneDetail:
                var swimLaneDetailAddress = new ContentContainerAddress(composite.Address);
                var swimLaneDetailTitle = composite.MetaData?.Title;
                var swimLaneDetailContainers = await BuildInnerContainers(composite, ct);
                return ContentContainerFactory
                    .CreateSwimLaneLaneDetail(swimLaneDetailAddress, swimLaneDetailTitle, swimLaneDetailContainers,
                        ContentContainerFactory.ToPresentationStyle(composite.MetaData), composite.CanLoadMore);
            
            // Here, CollectionDetail is accepted only when the collection slug starts with
            // "local_downloaded", ignoring case. Any other collection detail with local-data
            // metadata falls through to the default branch and throws.
            case ContentCompositeContainerType.CollectionDetail
                when composite.MetaData?.CollectionMetaData?.Slug?.StartsWith("local_downloaded",
                    StringComparison.InvariantCultureIgnoreCase) == true:
                var containerAddress = new ContentContainerAddress(composite.Address);
                // The server's child containers are ignored for this case; the children come
                // entirely from the route manager's collection detail.
                var containers = await BuildInnerDetailLocalDownloadedCollectionContainers(composite, ct);
                
                return ContentContainerFactory
                    .CreateCollectionDetail(containerAddress, containers, composite.MetaData,
                        composite.CanLoadMore);

            default:
                throw new ArgumentOutOfRangeException(nameof(composite.CompositeContainerType),
                    composite.CompositeContainerType,
                    $"The composite container type {composite.CompositeContainerType} is not supported!");
        }
    }

    private async Task<List<IContentContainer>?> BuildInnerDetailLocalDownloadedCollectionContainers(
        ContentCompositeContainerContractData composite, CancellationToken ct = default)
    {
        var address = new ContentContainerAddress(composite.Address);
        // Sort settings are read from the container address, with descending order as the default.
        var (sortBy, sortOrder) = address.GetSortSettings(SortOrder.Descending);
        // The null-forgiving operators rely on the case guard above, which only matches when
        // MetaData, CollectionMetaData and Slug are all non-null.
        var bffReplacement = await routeManager
            .GetCollectionDetailAsync(composite.MetaData!.CollectionMetaData!.Slug, sortBy, sortOrder, ct);
        
        return bffReplacement.Routes.ToContainerData(address, false, true);
    }

    private async Task<List<IContentContainer>?> BuildInnerLocalDownloadedCollectionContainers(
        ContentCompositeContainerContractData composite, CancellationToken ct = default)
    {
        // The whole downloaded collection is wrapped in a single tile container that reuses the
        // composite's own address.
        var localDownloaded = await routeManager.GetDownloadedCollectionAsync(ct);
        
        return new List<IContentContainer>()
        {
            new RouteCollectionTileContainer(new ContentContainerAddress(composite.Address),
                new RouteCollectionTileViewModel(localDownloaded))
        };
    }

    void IHandle<ContainerUpdatedMessage>.Handle(ContainerUpdatedMessage message)
    {
        // Messages without an address cannot be mapped to a cache key and are ignored.
        if (message?.Address is null)
        {
            return;
        }

        // Both keys are needed because forceLoad is part of the key, so the same address can be
        // cached twice.
        var keys = new List<ContentAddressCacheKey>()
        {
            new(message.Address, false),
            new(message.Address, true)
        };
        
        // CancellationToken.None keeps the invalidations from being cancelled, and they are not
        // awaited, so the handler returns before they finish.
        keys.ForEach(key => contentOutputCache?.InvalidateAsync(key, CancellationToken.None).AsyncCall());
    }

    void IHandle<SelectedLanguageChangedMessage>.Handle(SelectedLanguageChangedMessage message)
    {
        // Cached content is language dependent, so every entry is dropped, and the next request
        // for any address misses the cache and is fetched again.
        contentOutputCache?.InvalidateAllAsync().AsyncCall();
    }
}
