/*
 * Shows the trial challenge detail page's action buttons, a ride-next button and a more-info link,
 * and forwards their clicks to a TrialChallengeControlComponent added to the same object. Populate
 * hands the page data to that component, which refreshes task completion, and hides ride-next once
 * every task is done. GetNodes then leaves hidden buttons out of the navigation it reports.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.UI.Challenge.Content.ControlComponents;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using UnityEngine;

namespace Sydenor.UI.Challenge.Content
{
    public class TrialChallengeDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<TrialChallengeButtonsViewModel>>
    {
        SimpleButton rideNextButton;
        SimpleButton moreInfoButton;
        TrialChallengeControlComponent control;
        protected override float BottomMargin => 80f;
        protected override void Awake()
        {
            base.Awake();
            // This must be assigned before Initialize runs, because the ride-next delegate is
            // bound to this instance when the button is created.
            control = this.AddComponent<TrialChallengeControlComponent>();
        }
        protected override void Initialize()
        {
            base.Initialize();
            var rideNextButtonIcon = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-just_ride");
            var moreInfoButtonIcon = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-hyperlink");

            rideNextButton = AddButton("rideNextButton", ButtonStyles.Accent.Jumbo, I18n.Get("ChallengeDetailButtonsRideNextButton"), rideNextButtonIcon, control.RideNext);
            // The lambda reads control at click time, unlike the method group passed for
            // ride-next.
            moreInfoButton = AddButton("moreInfoButton", ButtonStyles.Tertiary.XLargeHyperlink, I18n.Get("MoreInfoAtSydenorComLabel"), moreInfoButtonIcon, () => control.MoreInfo());
        }
        protected override void Populate()
        {
            base.Populate();

            var data = ContentContainer.Data;
            if (data == null)
            {
                // Without data the buttons keep whatever state they already had.
                return;
            }

            control.SetTrialChallenge(data);
            rideNextButton.Active = control.CanRideNext;
            NeedsLayoutChildren = true;
        }
        protected override List<Node> GetNodes(UINavigation navigation)
        {
            var nodes = new List<Node>
                {
                    navigation.Add(rideNextButton.ButtonComponent, null, true),
                    navigation.Add(moreInfoButton.ButtonComponent, null, true),
                };
            // Both buttons are registered with navigation, but only active ones are returned, so a
            // hidden ride-next button drops out of the reported navigation order.
            return nodes.Where(item => item.Rect.Active).ToList();
        }
    }
}
