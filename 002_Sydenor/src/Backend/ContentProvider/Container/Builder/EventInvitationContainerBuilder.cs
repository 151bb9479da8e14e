/*
 * Mirrors the calendar-event builder for the CalendarEventInvitation entity type. Build switches
 * on the runtime type of Data and wraps each payload in a view model. It then either hands that
 * view model to a ContentContainerFactory detail-page helper or constructs a tile container
 * directly. Header and route-profile payloads share the event and route view models, while buttons
 * and tiles use invitation-specific ones.
 */
using System;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Event;
using ArApp.Bff.Model.Content.Response.Route;
using Sydenor.Backend.ContentProvider.Container;
using EventInvitationButtonsViewModel = Sydenor.Backend.Event.Invitation.Model.EventInvitationButtonsViewModel;
using EventInvitationTileViewModel = Sydenor.Backend.Event.Invitation.Model.EventInvitationTileViewModel;
using EventInvitationTileContainer = Sydenor.Backend.Event.Invitation.Content.Container.EventInvitationTileContainer;
using EventHeaderViewModel = Sydenor.Backend.Event.Model.EventHeaderViewModel;
using RouteProfileViewModel = Sydenor.Backend.Route.Model.RouteProfileViewModel;
using EventInvitationButtonsViewModelContractData = ArApp.Bff.Model.Content.Response.Event.EventInvitationButtonsViewModelContractData;
using EventInvitationTileViewModelContractData = ArApp.Bff.Model.Content.Response.Event.EventInvitationTileViewModelContractData;

namespace Sydenor.Backend.ContentProvider.Container.Builder
{
    public class EventInvitationContainerBuilder: IContainerBuilder
    {
        public bool CanBuild(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.CalendarEventInvitation;
        }

        public IContentContainer Build(ContentDataContainerContractData dataContainer)
        {
            IDataContentContainer container;
            
            // Only the four contract types listed are accepted. A null Data or any other payload
            // type reaches the default case, and its message carries the runtime type name or
            // "null".
            switch (dataContainer.Data)
            {
                case EventHeaderViewModelContractData headerData:
                    container = ContentContainerFactory.CreateDetailPageHeader(
                        dataContainer.ExtractAddress(),
                        new EventHeaderViewModel(headerData));
                    break;
                case RouteProfileViewModelContractData profileData:
                    container = ContentContainerFactory.CreateDetailPageRouteProfile(
                        dataContainer.ExtractAddress(),
                        new RouteProfileViewModel(profileData));
                    break;
                // Invitation buttons go through the same CreateDetailPageButtons helper used for
                // ordinary event buttons and differ only in the view model passed in.
                case EventInvitationButtonsViewModelContractData buttonData:
                    container = ContentContainerFactory.CreateDetailPageButtons(
                        dataContainer.ExtractAddress(),
                        new EventInvitationButtonsViewModel(buttonData));
                    break;
                case EventInvitationTileViewModelContractData tileData:
                    container = new EventInvitationTileContainer(
                        dataContainer.ExtractAddress(),
                        new EventInvitationTileViewModel(tileData));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unknown container data: " + (dataContainer.Data?.GetType().FullName ?? "null"));
            }
            
            return container;
        }
    }
}
