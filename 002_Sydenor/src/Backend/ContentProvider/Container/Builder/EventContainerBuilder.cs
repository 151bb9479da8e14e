/*
 * Turns calendar-event content data into display containers. CanBuild accepts only the
 * CalendarEvent entity type. Build does not look at the entity type and picks a container purely
 * from the runtime type of the Data payload, wrapping that payload in the matching view model.
 * Header, route-profile and button payloads go through ContentContainerFactory detail-page
 * helpers, while tiles get an EventTileContainer built directly.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Event;
using ArApp.Bff.Model.Content.Response.Route;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Event.Content.Container;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class EventContainerBuilder: IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.CalendarEvent;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            IDataContentContainer container;
            
            // The first case whose type matches wins. A null Data matches no type pattern, so it
            // falls through to the default case and the message ends with "null".
            switch (dataContainer.Data)
            {
                case EventHeaderViewModelContractData headerData:
                    container = ContentContainerFactory.CreateDetailPageHeader(
                        dataContainer.ExtractAddress(),
                        new EventHeaderViewModel(headerData));
                    break;
                // This handles route-profile data with the same view model and factory helper that
                // RouteContainerBuilder uses for that payload type.
                case RouteProfileViewModelContractData profileData:
                    container = ContentContainerFactory.CreateDetailPageRouteProfile(
                        dataContainer.ExtractAddress(),
                        new RouteProfileViewModel(profileData));
                    break;
                case EventButtonsViewModelContractData buttonData:
                    container = ContentContainerFactory.CreateDetailPageButtons(
                        dataContainer.ExtractAddress(),
                        new EventButtonsViewModel(buttonData));
                    break;
                case EventTileViewModelContractData tileData:
                    container = new EventTileContainer(
                        dataContainer.ExtractAddress(),
                        new EventTileViewModel(tileData));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
            
            return container;
        }
    }
}
