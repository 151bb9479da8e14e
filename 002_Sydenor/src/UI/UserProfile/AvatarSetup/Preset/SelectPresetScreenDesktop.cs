/*
 * Desktop variant that adds a UINavigation focus graph. The graph is rebuilt from scratch whenever
 * the visible state changes: on Start, when visible list items change, on full-screen toggles, and
 * when the loading indicator or error view is shown or hidden. UpdateNavigation builds the shared
 * nodes through AvatarSetupNavigationFactory. In the normal view it also links in the restore
 * button.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UserProfile.AvatarSetup.ColorSlider;
using Sydenor.UI.UserProfile.AvatarSetup.Navigation;
using PeldaRia.UI;
using System;

namespace Sydenor.UI.UserProfile.AvatarSetup.Preset
{
    public class SelectPresetScreenDesktop : SelectPresetScreenBase
    {
        private UINavigation navigation;

        protected override UIColorSlider CreateColorSlider()
        {
            // This slider variant lets the slider take part in the navigation graph.
            return UIRect.Create<AvatarSetupColorSliderWithNavigation>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();

            // List scrolling changes which items can take focus, so the graph is rebuilt.
            ListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
        }

        protected override void Start()
        {
            base.Start();

            UpdateNavigation();
        }

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);

            UpdateNavigation();
        }
        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            base.ShowLoadingIndicator(message, cancelAction);
            UpdateNavigation();
        }

        public override void HideLoadingIndicator()
        {
            base.HideLoadingIndicator();
            UpdateNavigation();
        }

        protected override void ShowErrorView()
        {
            base.ShowErrorView();
            UpdateNavigation();
        }

        protected override void HideErrorView()
        {
            base.HideErrorView();
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            navigation.Clear();

            var (backButtonNode, fullScreenButtonNode, colorSliderNode, listNode, closeButtonNode) = AvatarSetupNavigationFactory.SetupNavigation(
                navigation,
                topBar,
                backButton.ButtonComponent,
                colorSlider,
                avatarView.FullScreenButton.ButtonComponent,
                closeFullScreenButton.ButtonComponent,
                null,
                null,
                ListView,
                isFullScreenAvatarView,
                loadingIndicatorView,
                errorView
            );

            // With an error view, a loading indicator or full-screen mode active, only the
            // factory's nodes are used.
            if (errorView != null || loadingIndicatorView != null || isFullScreenAvatarView)
            {
                navigation.UpdateTopology();
                return;
            }

            // The restore button joins only when it exists and is active, as set by
            // UpdateRestoreButton.
            var restoreNode = restoreButton != null && restoreButton.IsActive() ? navigation.Add(restoreButton.ButtonComponent) : null;

            // Moving down from the colour slider reaches the restore button, or the list when
            // there is no restore button.
            colorSliderNode.Down(restoreNode ?? listNode);

            // The restore node links up to the slider, right to the list and left to the back
            // button.
            restoreNode?.Up(colorSliderNode).Right(listNode).Left(backButtonNode);

            navigation.UpdateTopology();
        }
    }
}
