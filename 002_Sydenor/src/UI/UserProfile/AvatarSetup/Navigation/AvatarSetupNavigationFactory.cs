/*
 * Builds the directional focus graph for the avatar setup screen on the UINavigation it is given,
 * and returns the main nodes it created. The close button, top bar and help button are always
 * added first. A loading indicator, then an error view, then full-screen avatar mode each replace
 * the normal graph with a small one of their own and return a tuple of all nulls. Otherwise the
 * normal graph links the close button, the optional colour slider, the full-screen avatar button,
 * the help button and the part list. The desktop screen clears the navigation before each call and
 * updates its topology afterwards.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.UserProfile.AvatarSetup.ColorSlider;
using Sydenor.UI.Workout.Common.LoadingIndicator;
using Sydenor.UI.Workout.Common.TopBar;
using PeldaRia.UI.ListView;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup.Navigation
{
    public static class AvatarSetupNavigationFactory
    {
        public static (Node backButtonNode, Node colorSliderNode, Node avatarFullScreenButtonNode, Node bottomListNode, Node firstColorNode) SetupNavigation(UINavigation navigation, TopBarView topBarView, Selectable closeButton,
            UIColorSlider colorSlider, Selectable avatarFullScreenButton, Selectable closeAvatarFullScreenButton, Selectable helpButton, Selectable buyButton, UIListView partList, bool isFullScreenAvatarView, FullScreenLoadingIndicatorView loadingIndicatorView, Workout.Common.ErrorView errorView)
        {
            var closeButtonNode = navigation.Add(closeButton);
            var topBarNode = topBarView.SetNavigation(navigation, closeButtonNode);

            var helpButtonNode = navigation.Add(helpButton);

            // While loading, focus is dropped and only the indicator's cancel button, if there is
            // one, becomes the default. The rest of the screen's controls are left unlinked.
            if (loadingIndicatorView != null)
            {
                navigation.Deselect();
                var cancelButton = loadingIndicatorView.GetCancelButton();
                if (cancelButton != null)
                {
                    var defaultNode = navigation.Add(cancelButton.ButtonComponent);
                    navigation.Default = defaultNode;
                }
                return (null, null, null, null, null);
            }
            // The error view's button becomes the default. Pressing up or left from it returns to
            // the close button.
            if (errorView != null)
            {
                navigation.Deselect();
                var button = errorView.GetButton();
                if (button != null)
                {
                    var defaultNode = navigation.Add(button.ButtonComponent);
                    defaultNode.Up(closeButtonNode)
                          .Left(closeButtonNode);
                    navigation.Default = defaultNode;
                }
                return (null, null, null, null, null);
            }

            // In full-screen mode the top bar is relinked to the full-screen close button. The
            // close, help and buy buttons form a vertical loop: down moves close → help → buy →
            // close. Null-conditional calls skip links for nodes that are null.
            if (isFullScreenAvatarView)
            {
                var fullScreenCloseButton = navigation.Add(closeAvatarFullScreenButton);
                topBarNode = topBarView.SetNavigation(navigation, fullScreenCloseButton);
                var buyButtonNode = navigation.Add(buyButton);

                fullScreenCloseButton.Down(helpButtonNode)
                                     .Up(topBarNode);

                (helpButtonNode)?.Up(fullScreenCloseButton)
                                 ?.Down(buyButtonNode);

                buyButtonNode?.Up(helpButtonNode)
                             .Down(fullScreenCloseButton);

                navigation.Deselect();
                navigation.Default = fullScreenCloseButton;

                return (null, null, null, null, null);
            }

            // The slider gets a node only when it is active and is the navigation-capable subtype.
            // Otherwise it is null, and links that would target it fall back to the close button
            // or the first list item.
            Node colorSliderNode = colorSlider != null && colorSlider.IsActive() ? (colorSlider as AvatarSetupColorSliderWithNavigation)?.SetupNavigation(navigation) : null;
            var avatarFullScreenButtonNode = navigation.Add(avatarFullScreenButton);
            var partListNodes = NavigationNodesFactory.GetListNodes(navigation, partList);
            // From close, right goes to the full-screen button and down goes to the slider, or to
            // the first list item when there is no slider.
            closeButtonNode.Right(avatarFullScreenButtonNode).Down(colorSliderNode ?? partListNodes.firstNode)
                           .Up(topBarNode);

            avatarFullScreenButtonNode.Left(colorSliderNode ?? closeButtonNode)
                                      .Right(partListNodes.firstNode)
                                      .Down(helpButtonNode ?? partListNodes.firstNode)
                                      .Up(closeButtonNode);

            helpButtonNode?.Up(avatarFullScreenButtonNode).Right(partListNodes.firstNode)
                           .Left(closeButtonNode);

            colorSliderNode?.Up(closeButtonNode)
                            .Right(avatarFullScreenButtonNode);

            partListNodes.firstNode?.Up(closeButtonNode)
                                    .Left(avatarFullScreenButtonNode);

            // Builds the links between list rows, with the full-screen button as the anchor given
            // as firstNode.
            NavigationNodesFactory.CreateListNavigation(partListNodes.listNodes, firstNode: avatarFullScreenButtonNode);

            // Focus starts on the close button in the normal layout.
            navigation.Default = closeButtonNode;

            // The part list's items hold no colour nodes, so there is no first colour node to give.
            return (closeButtonNode, colorSliderNode, avatarFullScreenButtonNode, partListNodes.firstNode, null);
        }
    }
}
