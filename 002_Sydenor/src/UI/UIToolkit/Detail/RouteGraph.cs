/*
 * Connects a loaded route profile container to the RouteProfile element found under the root,
 * passing it the geometry, the ascent cast to float and the user's progress.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    /// <summary>
    /// Elevation profile of a route on its detail page, with the user's progress along it.
    /// </summary>
    public class RouteGraph : DetailContainerScript
    {
        private readonly RouteProfile profile;

        public RouteGraph(VisualElement root, DetailPageRouteProfileContainer<RouteProfileViewModel> container) : base(root)
        {
            // Set uses profile, which is looked up before InitContainer is called with the
            // container.
            RegisterContainerLoaded<DetailPageRouteProfileContainer<RouteProfileViewModel>>(Set);
            profile = root.AssertQ<RouteProfile>();
            InitContainer(container);
        }

        public void Set(DetailPageRouteProfileContainer<RouteProfileViewModel> container)
        {
            var data = container.Data;
            profile.SetData(data.Geometry, (float)data.AscendedMeters, data.UserProgress);
        }
    }
}
