/*
 * Checks that ContentProviderBffResponseDeserializer, when registered as a System.Text.Json
 * converter, reads a composite page. Each child's entity type and container type decide the class
 * its data is parsed into. A child with an unsupported combination is left out of the page instead
 * of failing the parse.
 */
using System.Text.Json;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Content.Response.Event;
using ArApp.Bff.Model.Content.Response.Route;
using Sydenor.Backend.ContentProvider.Api;
using Xunit;

namespace Sydenor.Tests.Backend.ContentProvider
{
    public class ContentDeserializerTests
    {
        /// <summary>
        /// Wraps a payload in a data-container object. The entity and container types are written
        /// as their numeric enum values.
        /// </summary>
        private static string Data(ContentEntityType entity, ContentDataContainerType container, string data) =>
            $"{{\"address\":{{\"path\":\"x\"}},\"entityType\":{(int)entity},\"dataContainerType\":{(int)container},\"data\":{data}}}";

        [Fact]
        public void PageChildrenAreParsedByEntityAndContainerTypeAndUnsupportedOnesDropped()
        {
            var json = "{\"address\":{\"path\":\"page\"},\"compositeContainerType\":0,\"containers\":[" +
                       Data(ContentEntityType.Route, ContentDataContainerType.Tile, "{\"name\":\"Alps\",\"coinsForCompletion\":12}") + "," +
                       Data(ContentEntityType.CalendarEventInvitation, ContentDataContainerType.Tile, "{\"invitationId\":\"inv-1\",\"title\":\"Ride\"}") + "," +
                       Data(ContentEntityType.Route, ContentDataContainerType.Upload, "{}") + "]}";
            // The JSON uses camel-case names, such as coinsForCompletion for CoinsForCompletion,
            // so names must match without regard to case.
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            options.Converters.Add(new ContentProviderBffResponseDeserializer());

            var page = Assert.IsType<ContentCompositeContainerContractData>(JsonSerializer.Deserialize<IContentContainerContractData>(json, options));

            // The children that remain keep their order in the JSON: the route tile first, then
            // the invitation tile.
            Assert.Equal(2, page.Containers.Count);
            var route = Assert.IsType<RouteTileViewModelContractData>(((ContentDataContainerContractData)page.Containers[0]).Data);
            Assert.Equal(12, route.CoinsForCompletion);
            var invitation = Assert.IsType<EventInvitationTileViewModelContractData>(((ContentDataContainerContractData)page.Containers[1]).Data);
            Assert.Equal("inv-1", invitation.InvitationId);
            Assert.Equal("Ride", invitation.Title);
        }
    }
}
