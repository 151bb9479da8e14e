/*
 * Fills a route preview template with a route's name and its small thumbnail, looking up both
 * elements by name when the preview is constructed.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class EventRoutePreview : UitkTemplateScript
    {
        private readonly Label routeNameLabel;
        private readonly RemoteImage routeImage;

        public EventRoutePreview(VisualElement root) : base(root)
        {
            routeNameLabel = root.AssertQ<Label>("RouteName");
            routeImage = root.AssertQ<RemoteImage>("RouteImage");
        }

        /// <summary>
        /// Reads route, Thumbnails and Small directly, so each of them must be non-null.
        /// </summary>
        public void Set(RouteOverview route)
        {
            routeNameLabel.text = route.Name;
            routeImage.Url = route.Thumbnails.Small.ToString();
        }
    }
}
