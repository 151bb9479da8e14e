/*
 * Shows the route chosen for a workout. A download button switches to a downloaded icon once the
 * route video is done, and a second button opens route search for that workout. Set stores the
 * workout and the route. A ControlWorkoutRouteChangedMessage with a positive route id calls Set
 * again with the stored workout, so the widget follows route changes.
 */
using Caliburn.Micro;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Video;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Search.RouteSearch;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class ChangeRouteWidget : UitkTemplateScript, IHandle<ControlWorkoutRouteChangedMessage>
    {
        private readonly Label routeNameLabel;
        private readonly DownloadRouteButton downloadButton;
        private readonly VisualElement downloadedIcon;
        public int RouteId { get; private set; }
        private string workoutId;

        public ChangeRouteWidget(VisualElement root) : base(root)
        {
            routeNameLabel = root.AssertQ<Label>("RouteNameLabel");

            var downloadButtonElement = root.AssertQ<Button>("DownloadButton");
            downloadButton = new DownloadRouteButton(downloadButtonElement);
            var changeRouteButton = root.AssertQ<Button>("ChangeRouteButton");

            downloadedIcon = root.AssertQ<VisualElement>("DownloadedIcon");

            changeRouteButton.Clicked(ChangeRoute);
            downloadButton.DownloadStatusChanged += OnDownloadStatusChanged;
        }

        /// <param name="workoutToSet">Workout ID</param>
        /// <param name="routeToSetName">Route Name</param>
        public void Set(string workoutToSet, int routeToSetId, string routeToSetName)
        {
            workoutId = workoutToSet;
            RouteId = routeToSetId;
            // Without a name, the route id is shown as the label text.
            routeNameLabel.text = routeToSetName ?? routeToSetId.ToString();

            downloadButton.SetRoute(routeToSetId);
        }

        private void ChangeRoute()
        {
            // Until Set has stored a workout there is nothing to choose a route for, so the button
            // does nothing.
            if (workoutId == null)
                return;

            var screen = UitkScreensManager.Instance.InstantiateScreen<RouteSearchScreen>();
            screen.SetForWorkoutSelection(workoutId);
            Screens.Push(screen);
        }

        private void OnDownloadStatusChanged(RouteVideoDownloadStatus status)
        {
            // The button and the icon never show together: the button stays visible for every
            // status except Done.
            downloadButton.SetDisplay(status != RouteVideoDownloadStatus.Done);
            downloadedIcon.SetDisplay(status == RouteVideoDownloadStatus.Done);
        }

        public void Handle(ControlWorkoutRouteChangedMessage message)
        {
            // Ids of zero or less are ignored. The stored workout id is kept and only the route
            // changes.
            if (message.RouteId <= 0)
                return;

            Set(workoutId, message.RouteId, message.RouteName);
        }
    }
}
