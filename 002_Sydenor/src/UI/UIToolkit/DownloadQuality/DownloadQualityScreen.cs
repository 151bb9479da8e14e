/*
 * Lets the user pick which video quality of a route to download. Set passes the route to the
 * controller and fills the route tile and the quality buttons. A quality click goes to
 * DownloadVideo, which asks the controller to start the download and then either closes the screen
 * on success or shows a permission dialog when access was refused. A geometry callback hides the
 * tile and the spacer on narrow layouts.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.DownloadQuality
{
    public class DownloadQualityScreen : UitkScreen, IScaling<DashboardScaling>
    {
        public override string AnalyticName => "activity-summary/video-quality-download";

        private Button closeButton;

        private RouteTile routeTile;
        private DownloadQualityBox downloadQualityBox;
        private VisualElement content;

        private VisualElement spaceBetweenContainers;

        private DownloadQualityScreenController controller;

        protected override UitkScreenController CreateController()
        {
            // The controller field is assigned here as well as returned, because LoadViews, Set
            // and the download path call it directly.
            return controller = gameObject.AddComponent<DownloadQualityScreenController>();
        }

        public override void OnEscape()
        {
            Close();
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            content = root.AssertQ("ContentContainer");
            
            closeButton = root.AssertQ<Button>("CloseButton");
            closeButton.Clicked(controller.Close);

            spaceBetweenContainers = root.AssertQ("ContentSpace");
            
            routeTile = new RouteTile(content.AssertQ("Tile"), null);
            downloadQualityBox = new DownloadQualityBox(content.AssertQ("DownloadQualityBox"));
            // Quality clicks from the box go to the same DownloadVideo that
            // DownloadVideoFromCompApp uses.
            downloadQualityBox.DownloadQualityAction += DownloadVideo;
            
            root.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        public void Set(RouteDetail route) {
            controller.Set(route);
            routeTile.Set(new RouteTileViewModel(route.RouteOverview));
            
            // The tile is only informational here, so it ignores pointer input.
            routeTile.Root.pickingMode = PickingMode.Ignore;
            
            downloadQualityBox.SetQualitiesButtons(route);
            ReScan();
        }

        /// <summary>
        /// Public entry that downloads a given video without a button click.
        /// </summary>
        public void DownloadVideoFromCompApp(RouteVideoSetData videoSetData)
        {
            DownloadVideo(videoSetData);
        }

        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            // Focus starts on the close button and moves down into the quality box, and nested
            // navigation inside the box leads back to close.
            navigation.Default = closeButton;
            closeButton.Navigation(navigation).Down(downloadQualityBox);
            downloadQualityBox.AutoNestedNavigation(navigation, closeButton);
        }

        private void DownloadVideo(RouteVideoSetData route)
        {
            if (controller.DownloadVideo(route, out bool unauthorizedAccess))
            {
                controller.Close();
            }
            else if(unauthorizedAccess)
            {
                SimpleUitkDialog dialog = new SimpleUitkDialog(
                    I18n.Get("SettingsDownloadsPermissionRequiredDialogTitle"),
                    I18n.Get("SettingsDownloadsPermissionRequiredDialogMessage"),
                    new SimpleUitkDialog.ButtonDefinition(
                        SimpleUitkDialog.ButtonStyle.Default, 
                        I18n.General.Get("okButton")));
                ShowDialog(dialog);
            }
        }

        private void OnGeometryChanged(GeometryChangedEvent a)
        {
            // Widths mean nothing before layout, so earlier events are ignored.
            if (!root.IsLayouted())
                return;

            // The tile and the spacer appear only when the content is wider than 1280 units; at
            // 1024 both are hidden.
            routeTile.SetDisplay(root.contentRect.width > 1280f);
            spaceBetweenContainers.SetDisplay(root.contentRect.width > 1280f);
        }
    }
}
