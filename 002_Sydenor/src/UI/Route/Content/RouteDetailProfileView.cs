/*
 * Draws the route's elevation profile into the profile image's texture, with colours that depend
 * on the user's progress along the route.
 */
using Consts = Sydenor.UI.Common.Consts;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Route.Tiles.Utils;
using UnityEngine;

namespace Sydenor.UI.Route.Content
{
    public class RouteDetailProfileView : DetailProfileView<DetailPageRouteProfileContainer<RouteDetailViewModel>>
    {
        protected override void Populate()
        {
            base.Populate();
            var model = ContentContainer.Data;

            var profileColorProvider = new TileRouteProfileGenerator.DefaultColorProvider(
                Consts.Colors.Design3.NonContextual.JonquilYellow.Default,
                Consts.Colors.Design3.NonContextual.ElectricIndigo.Default,
                model.UserProgress);

            // The as cast gives null when the image's texture is not a Texture2D; the profile
            // comes from the route geometry and total ascent.
            TileRouteProfileGenerator.CreateProfileTexture(
                routeProfile.RawImage.Texture as Texture2D,
                6,
                model.Geometry,
                model.AscendedMeters, profileColorProvider);
        }
    }
}
