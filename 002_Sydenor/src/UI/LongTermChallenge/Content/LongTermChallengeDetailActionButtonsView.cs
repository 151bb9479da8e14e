/*
 * Builds the action area at the bottom of a long-term challenge detail page. It holds a join
 * button, a ride-now button next to a rounded pill showing a stage title and route name, and a
 * second pill shown once the challenge is over or every stage is done. Populate reads the
 * challenge from the content container and picks which of these are active from the joined, ended,
 * started and completed flags. It then hands the challenge to the control component and fills
 * either the ended pill at once or the in-progress pill after an awaited route lookup. Both fill
 * paths set NeedsLayoutChildren, so LayoutChildren re-measures the labels and places them.
 * Initialize relies on controlComponent already existing, because it binds button callbacks to it.
 */
using Consts = Sydenor.UI.Common.Consts;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Sydenor.Backend.LongTermChallenge;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Translation;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.LongTermChallenge.Content
{
    public class LongTermChallengeDetailActionButtonsView : ActionButtonsView<DetailPageButtonsContainer<Sydenor.Backend.LongTermChallenge.Model.LongTermChallengeViewModel>>
    {
        /// <summary>
        /// Caps the route label width so long route names are cut with an ellipsis and the ride-now
        /// button placed to its right stays near the pill.
        /// </summary>
        private const float RouteLabelMaxWidth = 400f;
        /// <summary>
        /// Shared height of both pills; the corner radius is half of it (60), so their ends are
        /// fully round.
        /// </summary>
        private const float PreferredInfoWrapperHeight = 120f;
        /// <summary>
        /// Gap before the stage label and between the route label and the ride-now button.
        /// </summary>
        private const float CommonSpace = 40f;

        private SimpleButton joinButton;
        private SimpleButton rideNowButton;
        private UIView infoWrapper;
        private UILabel stageLabel;
        private UILabel routeLabel;

        //Wrapper for having something where the informatino should be when the challange has ended
        private UIView challengeEndeddWrapper;

        /// <summary>
        /// Its text and icon are swapped by SetChallengeEnded depending on whether the user
        /// finished every stage.
        /// </summary>
        private UIImageLabel challengeEndedLabel;

        /// <summary>
        /// Performs registration, stage start and route lookups for the challenge handed over in
        /// Populate.
        /// </summary>
        private LongTermChallengeButtonsControlComponent controlComponent;

        // To increase visible distance behind action buttons
        protected override float BottomMargin => 80f;

        protected override void Awake()
        {
            base.Awake();
            // Created here because Initialize binds both button callbacks to this component.
            controlComponent = this.AddComponent<LongTermChallengeButtonsControlComponent>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            infoWrapper = UIRect.Create<UIView>(scrollView.Content.transform, nameof(infoWrapper));
            infoWrapper.BackgroundColor = Consts.Colors.Design3.Background.Canvas;

            // The join button gets the async registration callback and the ride-now button gets
            // the stage start; they go into different argument slots of AddButton.
            joinButton = AddButton(nameof(joinButton), ButtonStyles.Accent.XLarge, I18n.Get("GlobalChallengeDetailJoinChallengeButton"),
                Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-user_plus"), null, controlComponent.RegisterToChallengeAsync);
            // Stays hidden until Populate decides from the user's state.
            joinButton.Active = false;
            rideNowButton = AddButton(nameof(rideNowButton), ButtonStyles.Accent.XLarge, I18n.Get("LongTermChallengeRideNowButton"),
                Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-just_ride"), controlComponent.StartCurrentStage, null);

            stageLabel = LabelFactory.Design3.Create(infoWrapper.transform, nameof(stageLabel), LabelStyles.Text16ExtraBoldUpper, Consts.Colors.Design3.Text.Muted);

            routeLabel = LabelFactory.Design3.Create(infoWrapper.transform, nameof(routeLabel), LabelStyles.Text24Bold, Consts.Colors.Design3.Text.Default);
            // Kept to one line so a long route name ends in an ellipsis once LayoutChildren limits
            // the width.
            routeLabel.EnableWordWrapping = false;
            routeLabel.OverflowMode = TextOverflowModes.Ellipsis;

            challengeEndeddWrapper = UIRect.Create<UIView>(scrollView.Content.transform, nameof(challengeEndeddWrapper));
            challengeEndeddWrapper.BackgroundColor = Consts.Colors.Design3.Background.Canvas;

            // Starts as the all-stages-completed variant; SetChallengeEnded overwrites both the
            // text and the icon.
            challengeEndedLabel = LabelFactory.Design3.CreateImageLabel(challengeEndeddWrapper.transform, nameof(challengeEndedLabel), LabelStyles.Text24Bold,
                Consts.Colors.Design3.Text.Default, I18n.Get("LongTermChallengeAllStagesCompletedDetailInfo"),
                Resources.Load<Sprite>("Images/Design3/LongTermChallenge/Icons/icon-yes-circle"),
                new Vector2(32, 32));
        }

        protected override void Populate()
        {
            base.Populate();

            // With no container or no data, nothing changes and every element keeps its previous
            // state.
            var longTermChallenge = ContentContainer?.Data;
            if (longTermChallenge == null)
            {
                return;
            }

            var challenge = longTermChallenge.Data;

            var hasJoined = challenge.UserData.HasJoined;
            var hasEnded = challenge.HasEnded();
            var hasStarted = challenge.HasStarted();
            var userHasCompletedAllStages = challenge.UserCompletedAllStages();
            // Example: joined, started, not ended and not finished gives the info pill and
            // ride-now only. Not joined and not ended gives the join button only. Any ended
            // challenge shows only the ended pill.
            joinButton.Active = !hasJoined && !hasEnded;
            infoWrapper.Active = hasJoined && !userHasCompletedAllStages && !hasEnded && hasStarted;
            rideNowButton.Active = hasJoined && !userHasCompletedAllStages && !hasEnded && hasStarted;
            challengeEndeddWrapper.Active = (hasJoined && userHasCompletedAllStages) || hasEnded;

            // Set before the fill step, because SetChallengeInProgress asks this component for
            // route data.
            controlComponent.SetChallenge(challenge);

            // An ended challenge takes this path too, and the argument still chooses the completed
            // text when the user finished every stage, otherwise the better-luck text.
            if (hasEnded || userHasCompletedAllStages)
            {
                SetChallengeEnded(userHasCompletedAllStages);
            }
            else
            {
                // Not awaited: Populate returns before the labels are filled, and the rest happens
                // when the route lookup completes.
                SetChallengeInProgress(challenge).AsyncCall();
            }
        }

        private void SetChallengeEnded(bool hasCompletedAllStages)
        {
            challengeEndedLabel.Text = hasCompletedAllStages ? I18n.Get("LongTermChallengeAllStagesCompletedDetailInfo") :
                I18n.Get("LongTermChallengeBetterLuckNextTime");
            challengeEndedLabel.Image.Sprite = Resources.Load<Sprite>(hasCompletedAllStages ? "Images/Design3/LongTermChallenge/Icons/icon-yes-circle" : "Images/Design3/LongTermChallenge/Icons/icon-bicycle-standby");

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// With no current stage, or one the user already finished, it shows the next stage to
        /// unlock with a disabled, muted ride-now button whose text is the time until unlock.
        /// Otherwise it shows the current stage with an enabled ride-now button.
        /// </summary>
        private async Task SetChallengeInProgress(LongTermChallengeData longTermChallenge)
        {
            var stage = longTermChallenge.GetCurrentStage();
            if (stage == null || longTermChallenge.UserCompletedStage(stage.Id))
            {
                var nextStage = longTermChallenge.GetNextToUnlockStage();
                var stageRouteData = await controlComponent.GetRouteOverview(nextStage.TaskId);
                // The await can outlast the view; stop before touching labels of a destroyed
                // object.
                if (IsDestroyed())
                {
                    return;
                }
                stageLabel.Text = I18n.Get("LongTermChallengeNextStageTitle");
                routeLabel.Text = stageRouteData.Name;
                // With no unlock date the button text is empty; otherwise the remaining time until
                // unlock, formatted by Abbreviate, is put into the opens-in text.
                rideNowButton.Text = nextStage.UnlockDate == null ? string.Empty : I18n.Get("LongTermChallengeOpensIn",
                    (nextStage.UnlockDate.Value - System.DateTime.UtcNow).Abbreviate());
                var xLargeColors = ButtonStyles.Accent.XLarge.ButtonColors;
                // Restyles with the XLarge accent style, replacing only the background state
                // colors with muted yellow and keeping the border, text and icon colors.
                ButtonFactory.Design3.Style(rideNowButton, ButtonStyles.Accent.XLarge.With(null, new ButtonColors(new StateColors(Consts.Colors.Design3.NonContextual.JonquilYellow.Muted), xLargeColors.Border, xLargeColors.Text, xLargeColors.Icon)));
                rideNowButton.Interactable = false;
            }
            else
            {
                var stageRouteData = await controlComponent.GetRouteOverview(stage.TaskId);
                if (IsDestroyed())
                {
                    return;
                }
                stageLabel.Text = I18n.Get("LongTermChallengeCurrentStageTitle");
                routeLabel.Text = stageRouteData.Name;
                rideNowButton.Text = I18n.Get("LongTermChallengeRideNowButton");
                // Sets the full yellow background directly, so an earlier muted restyle of the
                // same button gives way to it.
                rideNowButton.BackgroundColor = Consts.Colors.Design3.NonContextual.JonquilYellow.Default;
                rideNowButton.Interactable = true;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Both pills sit at the origin. The ended pill is 40 wider than its label on each side
        /// with the label centered. The info pill runs from the stage label to 16 past the ride-now
        /// button.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            stageLabel.TrimSize();
            routeLabel.TrimSize();
            // Example: a route label that trims to 520 wide is trimmed again to 400 and shows an
            // ellipsis.
            if (routeLabel.Width > RouteLabelMaxWidth)
            {
                routeLabel.TrimSize(RouteLabelMaxWidth);
            }

            infoWrapper.Position = Vector2.zero;
            infoWrapper.Height = PreferredInfoWrapperHeight;
            infoWrapper.SetCornerRadius(PreferredInfoWrapperHeight / 2f);

            challengeEndedLabel.TrimSize();
            challengeEndeddWrapper.Position = Vector2.zero;
            challengeEndeddWrapper.Height = PreferredInfoWrapperHeight;
            challengeEndeddWrapper.SetCornerRadius(PreferredInfoWrapperHeight / 2f);
            challengeEndeddWrapper.Width = 80f + challengeEndedLabel.Width;
            challengeEndedLabel.Center = challengeEndeddWrapper.Center;

            stageLabel.Left = CommonSpace;
            // Centers the two stacked labels vertically: labels 20 and 32 high give a top of (120
            // - 52) / 2 = 34.
            stageLabel.Top = (infoWrapper.Height - (routeLabel.Height + stageLabel.Height)) / 2f;
            routeLabel.Left = stageLabel.Left;
            routeLabel.Top = stageLabel.Bottom;
            rideNowButton.CenterY = infoWrapper.CenterY;
            rideNowButton.Left = routeLabel.Right + CommonSpace;

            infoWrapper.Width = rideNowButton.Right + 16;
        }
        
        protected override List<Node> GetNodes(UINavigation navigation)
        {
            // Both buttons are added to navigation, but only nodes whose rect is active are
            // returned.
            return new List<Node> { navigation.Add(rideNowButton.ButtonComponent), navigation.Add(joinButton.ButtonComponent) }.Where(item => item.Rect.Active && item).ToList();
        }

        /// <summary>
        /// Whenever the ended pill is active, both buttons are hidden by the Populate rules, so no
        /// navigation is offered.
        /// </summary>
        public override bool HasNodes() => !challengeEndeddWrapper.Active;
    }
}
