/*
 * Desktop version of the part selection screen, adding keyboard and gamepad navigation through a
 * UINavigation component. Every change to which controls are visible calls UpdateNavigation, which
 * rebuilds the whole focus graph. These changes include loading, error view, full-screen mode, the
 * purchase and help dialogs, and list scrolling. The colour slider is created as the
 * navigation-capable subtype, because the navigation factory only links a slider of that type.
 */
using System;
using Sydenor.Backend.Avatar.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.UserProfile.AvatarSetup.Common;
using Sydenor.UI.UserProfile.AvatarSetup.ColorSlider;
using Sydenor.UI.UserProfile.AvatarSetup.Navigation;
using Sydenor.UI.Workout.Common.TopBar;
using PeldaRia.UI;

namespace Sydenor.UI.UserProfile.AvatarSetup.Part
{
    public class SelectPartScreenDesktop : SelectPartScreenBase
    {
        private UINavigation navigation;

        protected override Sydenor.UI.Common.UIColorSlider CreateColorSlider()
        {
            return UIRect.Create<AvatarSetupColorSliderWithNavigation>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();
            navigation = this.AddComponent<UINavigation>();
            // List rows are created or recycled as the visible set changes, so the list's focus
            // nodes must be rebuilt each time.
            ListView.OnVisibleItemsChanged.AddListener(UpdateNavigation);
        }

        protected override void Start()
        {
            base.Start();
            // Builds the first graph once the base Start has run.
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

        public override void SetFullScreenAvatarView(bool fullScreen)
        {
            base.SetFullScreenAvatarView(fullScreen);
            UpdateNavigation();
        }

        public override void ShowCoinsNeededDialog()
        {
            base.ShowCoinsNeededDialog();
            UpdateNavigation();
        }

        public override void ShowConfirmPurchaseDialog(AvatarPartItem part)
        {
            base.ShowConfirmPurchaseDialog(part);
            UpdateNavigation();
        }

        protected override void ShowBikeParametersDialog()
        {
            base.ShowBikeParametersDialog();
            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // Clears the old graph first so nodes for hidden or recycled controls don't linger.
            // The tuple returned by the factory is not used here.
            navigation.Clear();
            AvatarSetupNavigationFactory.SetupNavigation(
                navigation,
                topBar,
                backButton.ButtonComponent,
                colorSlider,
                avatarView.FullScreenButton.ButtonComponent,
                closeFullScreenButton.ButtonComponent,
                partDetailsView.HelpButton.ButtonComponent,
                partDetailsView.BuyButton.ButtonComponent,
                ListView,
                isFullScreenAvatarView,
                loadingIndicatorView,
                errorView
            );
            // Applies the links the factory just set.
            navigation.UpdateTopology();
        }
    }
}
