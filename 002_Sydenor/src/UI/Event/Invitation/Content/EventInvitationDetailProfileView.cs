/*
 * After the base population, draws the invitation's route elevation profile into the profile
 * image's existing texture. The texture is generated from the route geometry, if there is one, and
 * from the ascended meters truncated to an integer, using a two-color provider.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Route.Api;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Route.Tiles.Utils;
using UnityEngine;

namespace Sydenor.UI.Event.Invitation.Content
{
    public class EventInvitationDetailProfileView : DetailProfileView<DetailPageRouteProfileContainer<EventInvitationRouteProfileViewModel>>
    {
        protected override void Populate()
        {
            base.Populate();

            var routeProfileData = ContentContainer.Data;
            var defaultColorProvider = new TileRouteProfileGenerator.DefaultColorProvider(
                    Colors.Design3.NonContextual.JonquilYellow.Default,
                    Colors.Design3.NonContextual.ElectricIndigo.Default);

            TileRouteProfileGenerator.CreateProfileTexture(
                    routeProfile.RawImage.Texture as Texture2D,
                    6,
                    routeProfileData.Geometry?.ToRouteGeometryPointData(),
                    (int)routeProfileData.AscendedMeters,
                    defaultColorProvider);
        }
    }
}
