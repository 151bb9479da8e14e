/*
 * Turns a calendar event or invitation content block into its typed contract for the requested
 * container. Header and chart use one class for both kinds, with the chart reusing the route
 * profile contract, while buttons and tiles pick the invitation or event class by entity type.
 * Other containers throw ContentDataContainerTypeNotSupportedException, and CanParse limits use to
 * these two entity types.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Event;
using ArApp.Bff.Model.Content.Response.Route;
using Sydenor.Backend.ContentProvider.Exceptions;

namespace Sydenor.Backend.ContentProvider.Api.Parser
{
    /// <summary>
    /// Calendar events and event invitations; both share the header and the route profile chart.
    /// </summary>
    public class EventContentDataParser : IContentDataParser
    {
        public bool CanParse(ContentEntityType entityType)
        {
            return entityType == ContentEntityType.CalendarEvent ||
                   entityType == ContentEntityType.CalendarEventInvitation;
        }

        public object Parse(JsonElement dataJson, ContentEntityType entityType, ContentDataContainerType containerType,
            JsonSerializerOptions options)
        {
            var isInvitation = entityType == ContentEntityType.CalendarEventInvitation;
            // Any entity type that isn't the invitation is read as a plain event here.
            return containerType switch
            {
                ContentDataContainerType.Header => dataJson.Deserialize<EventHeaderViewModelContractData>(options),
                ContentDataContainerType.Chart => dataJson.Deserialize<RouteProfileViewModelContractData>(options),
                ContentDataContainerType.Buttons => isInvitation ? dataJson.Deserialize<EventInvitationButtonsViewModelContractData>(options) : dataJson.Deserialize<EventButtonsViewModelContractData>(options),
                ContentDataContainerType.Tile => isInvitation ? dataJson.Deserialize<EventInvitationTileViewModelContractData>(options) : dataJson.Deserialize<EventTileViewModelContractData>(options),
                _ => throw new ContentDataContainerTypeNotSupportedException(containerType.ToString())
            };
        }
    }
}
