/*
 * Serves route search results for the search tab page and for the page that selects a route for a
 * workout. Both pages register the same two handlers. The first page of results is built from a
 * search query made from the address's filter data, together with the route tags as metadata.
 * Later pages are fetched with the token and limit carried in a token load-more context, and they
 * are mapped back onto the same address.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider;
using static Sydenor.Backend.ContentProvider.AddressRegistry;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.Content.Container.Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Workout.Content.Container;

namespace Sydenor.Backend.Route.Search.Content
{
    public class SearchContentProvider : SubContentProvider
    {
        private readonly IRouteManager routeManager;
        
        public SearchContentProvider(IRouteManager routeManager)
        {
            // A missing route manager fails here at construction instead of at the first search.
            this.routeManager = routeManager ?? throw new ArgumentNullException(nameof(routeManager));
        }

         protected override void SetSupportedContent()
        {
            AddContainerSupport(DashboardAddress.SearchTab.Page,
                async (addr, _, ct) =>
                {
                    return await GetSearchResultExtendedAsync(addr, ct);
                });

            AddLoadMoreSupport(DashboardAddress.SearchTab.Page, async (addr, context, ct) =>
            {
                return await SearchMore(addr, context, ct);
            });
            
            AddContainerSupport(Other.SelectRouteForWorkoutAddress.Page,
                async (addr, _, ct) =>
                {
                    return await GetSearchResultExtendedAsync(addr, ct);
                });

            AddLoadMoreSupport(Other.SelectRouteForWorkoutAddress.Page, async (addr, context, ct) =>
            {
                return await SearchMore(addr, context, ct);
            });
        }
         
         private async Task<SearchRoutesContainer> GetSearchResultExtendedAsync(IAddressable address,
             CancellationToken ct = default)
         {
             // Only the two registered pages are accepted; any other address throws instead of
             // returning an empty container.
             if (!address.IsOfScreen(DashboardAddress.SearchTab.Page) 
                 && !address.IsOfScreen(Other.SelectRouteForWorkoutAddress.Page))
             {
                 throw new ArgumentException($"The container factory method does not support given address: {address}!");
             }

             // The filter is read from the address, and the second query argument is a fixed 48
             // for every first-page request.
             var query = new SearchQuery(RouteFilterData.FromAddress(address), 48);
             
             var search = await routeManager.SearchAsync(query, ct);

             var searchedRoutes = search.ToContainerData(address);
             // The tags are requested only after the search finishes. Because of
             // ConfigureAwait(false), the container may be built on a thread other than the
             // caller's.
             var metadata = new SearchRoutesMetaData(await routeManager.GetRouteTagsAsync(ct).ConfigureAwait(false));

             return new SearchRoutesContainer(address, searchedRoutes, metadata);
         }
         
         private async Task<IReadOnlyList<IContentContainer>> SearchMore(IAddressable address, ILoadMoreContext loadMore, CancellationToken ct = default)
         {
             // Only a token-based context can continue a search; any other load-more context
             // throws.
             if (loadMore is not TokenLoadMoreContext nextSearchParams)
             {
                 throw new ArgumentException($"The load more context is not supported: {loadMore}!");
             }
             
             var morePastEvents = 
                 await routeManager.SearchNextAsync(nextSearchParams.Token, nextSearchParams.Limit, ct);

             return morePastEvents.ToContainerData(address);
         }
    }
}
