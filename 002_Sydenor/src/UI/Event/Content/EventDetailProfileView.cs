/*
 * Redraws the event's route elevation profile after the base view has populated. It paints into
 * the profile image's texture using yellow and indigo colors, the route geometry and the ascent in
 * meters.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Route.Api;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Route.Tiles.Utils;
using UnityEngine;

namespace Sydenor.UI.Event.Content
{
    public class EventDetailProfileView : DetailProfileView<DetailPageRouteProfileContainer<EventRouteProfileViewModel>>
    {
        protected override void Populate()
        {
            base.Populate();

            var content = ContentContainer.Data;

            // Colors for the generated profile texture; they replace whatever the base view's
            // defaults are.
            var colorProvider = new TileRouteProfileGenerator.DefaultColorProvider(
                Colors.Design3.NonContextual.JonquilYellow.Default,
                Colors.Design3.NonContextual.ElectricIndigo.Default,
                0.0f);

            // A texture that is not a Texture2D is passed as null, and a missing Geometry passes
            // null through the conditional access. AscendedMeters is cast to int, which truncates,
            // so 152.9 becomes 152.
            TileRouteProfileGenerator.CreateProfileTexture(routeProfile.RawImage.Texture as Texture2D, 6,
                                                           content.Geometry?.ToRouteGeometryPointData(),
                                                           (int)content.AscendedMeters, colorProvider);
        }
    }
}
