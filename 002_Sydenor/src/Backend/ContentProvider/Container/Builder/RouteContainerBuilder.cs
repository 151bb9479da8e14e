/*
 * Turns route content data into containers for the Route, RouteCollectionTile and
 * RouteSegmentLeaderboardTile entity types. Build ignores which of those entity types it was given
 * and chooses among eight payload types by the runtime type of Data. Detail-page pieces (header,
 * data table, profile, buttons and video) go through ContentContainerFactory helpers. Route,
 * route-collection and segment-leaderboard tiles construct their own container classes.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Route;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class RouteContainerBuilder: IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.Route ||
                   entityType == ContentEntityType.RouteCollectionTile ||
                   entityType == ContentEntityType.RouteSegmentLeaderboardTile;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            IContentContainer container;
            
            // The first case whose type matches wins. Null Data matches none of them and ends in
            // the default case with "null" in the message.
            switch (dataContainer.Data)
            {
                case RouteHeaderViewModelContractData headerData:
                    container = ContentContainerFactory.CreateDetailPageHeader(
                        dataContainer.ExtractAddress(),
                        new RouteHeaderViewModel(headerData));
                    break;
                // Among the builders shown, only this one produces a data-table detail-page
                // container, through CreateDetailPageDataTable with a RouteTableViewModel.
                case RouteTableViewModelContractData tableData:
                    container = ContentContainerFactory.CreateDetailPageDataTable(
                        dataContainer.ExtractAddress(),
                        new RouteTableViewModel(tableData));
                    break;
                // Route profiles are handled exactly as in the event and event-invitation
                // builders, with the same view model and factory helper.
                case RouteProfileViewModelContractData profileData:
                    container = ContentContainerFactory.CreateDetailPageRouteProfile(
                        dataContainer.ExtractAddress(),
                        new RouteProfileViewModel(profileData));
                    break;
                case RouteButtonsViewModelContractData buttonData:
                    container = ContentContainerFactory.CreateDetailPageButtons(
                        dataContainer.ExtractAddress(),
                        new RouteButtonsViewModel(buttonData));
                    break;
                // Video payloads are wrapped in VideoViewModel and passed to
                // CreateDetailPageVideo. Among the builders shown, only this one accepts that
                // payload type.
                case VideoViewModelContractData videoData:
                    container = ContentContainerFactory.CreateDetailPageVideo(
                        dataContainer.ExtractAddress(), 
                        new VideoViewModel(videoData));
                    break;
                case RouteTileViewModelContractData tileData:
                    container = new RouteTileContainer(
                        dataContainer.ExtractAddress(),
                        new RouteTileViewModel(tileData));
                    break;
                case RouteCollectionTileViewModelContractData routeCollectionData:
                    // The route-collection and segment-leaderboard types are written with partial
                    // namespace paths that are resolved through the enclosing namespaces instead
                    // of being imported.
                    container = new Route.RouteCollection.Content.Container.RouteCollectionTileContainer(
                        dataContainer.ExtractAddress(), 
                        new Route.RouteCollection.Model.RouteCollectionTileViewModel(routeCollectionData));
                    break;
                case RouteSegmentLeaderboardTileViewModelContractData routeSegmentLeaderboardData:
                    container = new Route.RouteSegments.Content.RouteSegmentLeaderboardTileContainer(
                        dataContainer.ExtractAddress(), 
                        new Route.RouteSegments.Model.RouteSegmentLeaderboardTileViewModel(routeSegmentLeaderboardData));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
            
            return container;
        }
    }
}
