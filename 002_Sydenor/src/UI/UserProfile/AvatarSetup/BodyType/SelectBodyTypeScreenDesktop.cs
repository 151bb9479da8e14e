/*
 * Desktop variant of the body-type screen that adds a UINavigation component and rebuilds its
 * whole selection graph whenever the layout changes. Layout changes include the visible list
 * items, the full-screen avatar mode, and the loading and error views appearing or going away. The
 * shared avatar-setup factory builds the common nodes, and this class adds the gender toggle
 * between the top bar and the item list. Before a loading or error view is shown, the selected
 * node is saved so it can become the default again once the normal layout is rebuilt.
 */
#region

using System;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.UserProfile.AvatarSetup.ColorSlider;
using Sydenor.UI.UserProfile.AvatarSetup.Navigation;
using PeldaRia.UI;

#endregion

namespace Sydenor.UI.UserProfile.AvatarSetup.BodyType
{
    public class SelectBodyTypeScreenDesktop : SelectBodyTypeScreenBase
    {
        private UINavigation navigation;
        private Node         lastSelectedNode;

        protected override UIColorSlider CreateColorSlider()
        {
            return UIRect.Create<AvatarSetupColorSliderWithNavigation>(transform, null);
        }


        protected override void Initialize()
        {
            base.Initialize();

            navigation = this.AddComponent<UINavigation>();

            // Rebuilds the graph each time the list's visible items change.
            ListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
        }

        protected override void Start()
        {
            base.Start();

            // First build of the graph, after the base Start has run.
            UpdateNavigation();
        }

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);

            UpdateNavigation();
        }

        public override void ShowLoadingIndicator(string message = null, Action cancelAction = null)
        {
            // Saved before the overlay changes the graph, so the rebuild in UpdateNavigation can
            // restore it as the default.
            lastSelectedNode = navigation.Selected;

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
            // Same saving as for the loading view, so the selection can come back after the error
            // view.
            lastSelectedNode = navigation.Selected;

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
            // Cleared first because the graph is rebuilt from scratch on every call.
            navigation.Clear();

            // Only the top bar and item list nodes of the factory result are used here.
            var (_, _, topBarNavigationNode, itemListNavigationNode, _) =
                AvatarSetupNavigationFactory.SetupNavigation(navigation,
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
                                                             errorView);

            // The gender toggle joins the graph only in the normal layout: no error view, no
            // loading view and no full-screen avatar.
            if (errorView == null && loadingIndicatorView == null && !isFullScreenAvatarView)
            {
                // gender toggle switch
                var genderToggleSwitchNode = navigation.Add(genderToggleBar.SelectableComponent);

                topBarNavigationNode.Right(genderToggleSwitchNode);
                genderToggleSwitchNode.Down(itemListNavigationNode).Left(topBarNavigationNode);
                // The item list node may be null, so its link back up to the toggle is
                // conditional.
                itemListNavigationNode?.Up(genderToggleSwitchNode);

                // Restores the node saved before a loading or error view, so focus returns to
                // where it was.
                if (lastSelectedNode != null)
                {
                    navigation.Default = lastSelectedNode;
                }
            }

            // Called last, after all nodes and links are in place.
            navigation.UpdateTopology();
        }
    }
}
