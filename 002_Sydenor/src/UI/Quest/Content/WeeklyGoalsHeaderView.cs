/*
 * Header of the weekly goals detail page. It shows the title, the time left with the end date, and
 * a progress bar of completed goals. When the full-completion reward has coins or experience, it
 * also shows a right-aligned reward block with a claim button or a collected label. Initialize
 * builds the widgets and attaches a WeeklyGoalsControlComponent. Populate reads the container
 * data, toggles the reward widgets and asks for layout, and LayoutChildren then positions them. A
 * successful claim opens an experience reward dialog whose callback publishes the claim message; a
 * failed claim shows an error toast.
 */
using System;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Dialog.GoalReward;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Quest.Content.ControlComponents;
using Sydenor.UI.Quest.Common;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Quest.Content
{
    public class WeeklyGoalsHeaderView : ProgressDetailHeaderView<Backend.ContentProvider.Container.DetailPageContainer<WeeklyGoalsHeaderViewModel>>
    {
        /// <summary>
        /// Side length of both reward icons. It is also the icon row height counted in
        /// GetRewardContentHeight.
        /// </summary>
        private const float IconSize = 64;
        
        private UILabel endDateTimeLabel;
        private UILabel rewardTitleLabel;
        private UIImage coinsImage;
        private UIImage experienceImage;
        private UILabel coinsLabel;
        private UILabel experienceLabel;
        private Sydenor.UI.Common.Buttons.SimpleButton claimButton;
        private UILabel claimedLabel;
        /// <summary>
        /// Remembers the last ShowReward call. LayoutChildren skips the reward layout while it is
        /// false.
        /// </summary>
        private bool showReward;

        /// <summary>
        /// Experience amount stored by SetReward and handed to the reward dialog after a successful
        /// claim.
        /// </summary>
        private int xpReward;
        private WeeklyGoalsControlComponent controlComponent;

        /// <summary>
        /// The reward block takes the right side, so the main box is capped at 60% of the
        /// horizontal space; for example, 1000 of space allows at most 600.
        /// </summary>
        protected override float MainBoxWidth => Mathf.Min(base.MainBoxWidth, HorizontalSpace * 0.6f);
        protected override float MinHeight => 336;
        protected override float BottomMargin => 40;

        protected override void Initialize()
        {
            base.Initialize();
            
            endDateTimeLabel = LabelFactory.Design3.Create(MainBox, "endDateTimeLabel", LabelStyles.Text24, Colors.Design3.Text.Muted);

            // The claim path goes through this component, and ClaimReward and ClaimRewardCallback
            // do nothing while it is null.
            controlComponent = AddComponent<WeeklyGoalsControlComponent>();
            
            SetTitle(I18n.Get("WeeklyGoalsTitle"));

            rewardTitleLabel = LabelFactory.Design3.Create(transform, "rewardTitleLabel", LabelStyles.Text20, Colors.Design3.Text.Muted, I18n.Get("WeeklyGoalsCompleteAllRewardTitle"));
            // Right alignment keeps the title flush with the right edge that every reward widget
            // is aligned to.
            rewardTitleLabel.Alignment = TextAnchor.MiddleRight;

            coinsImage = UIRect.Create<UIImage>(transform);
            coinsImage.name = nameof(coinsImage);
            coinsImage.Sprite = Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-coin");
            coinsImage.Size = new Vector2(IconSize, IconSize);
            
            coinsLabel = LabelFactory.Design3.Create(transform, "coinsLabel", LabelStyles.Text40ExtraBold, Colors.Design3.Text.Accent);
            
            experienceImage = UIRect.Create<UIImage>(transform);
            experienceImage.name = nameof(experienceImage);
            experienceImage.Sprite = Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-xp");
            experienceImage.Size = new Vector2(IconSize, IconSize);
            
            experienceLabel = LabelFactory.Design3.Create(transform, "experienceLabel", LabelStyles.Text40ExtraBold, Colors.Design3.NonContextual.Eucalyptus.Default);

            claimButton = ButtonFactory.Design3.Create(
                transform,
                "claimButton",
                ButtonStyles.Accent.Large,
                I18n.Get("questLogCollectRewardButton"), 
                onClick: ClaimReward);
            
            claimedLabel = LabelFactory.Design3.Create(transform, "claimedLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Subtle, I18n.Get("questLogRewardCollected"));
            claimedLabel.Alignment = TextAnchor.MiddleRight;

            // The title shrinks between 72 and 96 points so it fits the narrowed main box.
            titleLabel.EnableAutoSizing = true;
            titleLabel.FontSizeMin = 72f;
            titleLabel.FontSizeMax = 96f;
        }

        /// <summary>
        /// Every widget requires show to be true, so ShowReward(false) hides the whole block
        /// whatever the other flags are; those flags default to false.
        /// </summary>
        private void ShowReward(bool show, bool showCoins = false, bool showXp = false, bool isClaimable = false, bool isComplete = false)
        {
            showReward = show;
            rewardTitleLabel.Active = show;
            coinsImage.Active = show && showCoins;
            coinsLabel.Active = show && showCoins; 
            experienceImage.Active = show && showXp;
            experienceLabel.Active = show && showXp;
            claimButton.Active = show && isClaimable;
            claimedLabel.Active = show && isComplete;
        }

        /// <summary>
        /// Button handler; returns early if the view is destroyed or not yet initialized.
        /// </summary>
        private async void ClaimReward()
        {
            if (IsDestroyed() || controlComponent == null)
                return;

            // On success, the reward dialog gets the stored xpReward and the claim message is
            // published from its callback rather than here.
            if (await controlComponent.ClaimReward())
                GoalRewardViewFactory.ShowExperienceReward(xpReward, ClaimRewardCallback);
            else
                new Toast(I18n.Get("WeeklyGoalsFailedToClaimReward"), ToastStyle.Error).Show(null, true);
        }

        private void ClaimRewardCallback()
        {
            // Checks again because the view can be destroyed while the reward dialog is open.
            if (IsDestroyed() || controlComponent == null)
                return;

            // Publishes WeeklyGoalClaimedMessage so subscribers can refresh after the reward is
            // shown.
            controlComponent.PublishClaimMessage();
        }

        protected override void Populate()
        {
            var viewData = ContentContainer.Data;
            
            // Without data nothing is updated and no layout is requested.
            if (viewData == null)
                return;

            // topText shows the relative time left and endDateTimeLabel shows the absolute end
            // date; a null formatted date becomes an empty string.
            topText.Text = WeeklyGoalTimeHelper.GetWeeklyGoalEndText(viewData.AvailableTo);
            endDateTimeLabel.Text = DateTimeUtils.ToSydenorFormattedDatetime(viewData.AvailableTo) ?? "";
            
            // Passes the total goal count and the completed count, for example Set(5, 3).
            ProgressView.Set(viewData.GoalsCount, viewData.CompletedGoalsCount);

            // The block is hidden only when neither amount is positive; for example, 0 coins and
            // 50 XP still shows it with only the XP row.
            if (viewData.FullCompletionRewardCoins <= 0 && viewData.FullCompletionRewardExperience <= 0)
                ShowReward(false);
            else
                SetReward(viewData);

            // Positions are set later in LayoutChildren, because visibility and texts have
            // changed.
            NeedsLayoutChildren = true;
        }

        private void SetReward(WeeklyGoalsHeaderViewModel viewData)
        {
            // DateTime.MinValue marks a full completion that has not happened yet.
            bool complete = viewData.FullCompletionCompletedAt != DateTime.MinValue;
            // The claim button needs the reward to be claimable and not completed, while the
            // collected label needs it completed, so at most one of them shows. For example,
            // claimable with MinValue shows the button, completed shows the label, and neither
            // shows nothing.
            ShowReward(true, viewData.FullCompletionRewardCoins > 0, viewData.FullCompletionRewardExperience > 0,
                viewData.FullCompletionIsClaimable && viewData.FullCompletionCompletedAt == DateTime.MinValue,
                complete);
            xpReward = viewData.FullCompletionRewardExperience;
            // Amounts get a plus prefix, so 150 becomes "+150".
            coinsLabel.Text = $"+{viewData.FullCompletionRewardCoins}";
            experienceLabel.Text = $"+{viewData.FullCompletionRewardExperience}";
            // A completed reward is drawn at half opacity: the icons as white with alpha 0.5, and
            // the labels keeping their own color with alpha 0.5.
            if (complete)
            {
                var color = Colors.White;
                color.a = 0.5f;
                experienceImage.Color = color;
                coinsImage.Color = color;
                color = coinsLabel.Color;
                color.a = 0.5f;
                coinsLabel.Color = color;
                color = experienceLabel.Color;
                color.a = 0.5f;
                experienceLabel.Color = color;
            }
        }

        /// <summary>
        /// The block height is the title plus 8, one icon row of IconSize, plus 24 and the height
        /// of whichever of the button or collected label is active. For example, a 30 title and an
        /// 80 button give 38 + 64 + 104 = 206. The icon row always counts, since the block only
        /// shows with coins or XP.
        /// </summary>
        private float GetRewardContentHeight()
        {
            return 0 +
                   (rewardTitleLabel.Height + 8) +
                   IconSize +
                   (claimButton.Active ? claimButton.Height + 24 : 0) + 
                   (claimedLabel.Active ? claimedLabel.Height + 24 : 0);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Trimmed first because the end date is placed from its right edge.
            topText.TrimSize();

            endDateTimeLabel.TrimSize();
            endDateTimeLabel.CenterY = topText.CenterY;
            // The end date sits 16 to the right of the time-left text, on the same vertical
            // center.
            endDateTimeLabel.Left = topText.Right + 16;

            if (!showReward)
                return;

            // Reward texts wrap within half the width minus 40; for example, a width of 1200 gives
            // 560.
            var rewardWidth = (Width / 2.0f) - 40;
            
            rewardTitleLabel.TrimSize(rewardWidth);
            claimButton.SetPreferredSize();
            claimedLabel.TrimSize(rewardWidth);
            coinsLabel.TrimWidth();
            // Each label matches its icon's height so they share one row.
            coinsLabel.Height = coinsImage.Height;
            experienceLabel.TrimWidth();
            experienceLabel.Height = experienceImage.Height;
            
            // Computed only after the widgets are sized, because it reads their current heights.
            var contentHeight = GetRewardContentHeight();

            rewardTitleLabel.Right = Width - LeftMargin;
            // Centers the block vertically; for example, height 336 and content 206 put the
            // title's top at 65.
            rewardTitleLabel.Top = (Height - contentHeight) / 2;

            // Coins go rightmost, then right moves to the left of the coin icon so the XP pair
            // follows 8 further left.
            var right = rewardTitleLabel.Right;
            var bottom = 0f;
            if (coinsImage.Active)
            {
                coinsLabel.Right = right;
                coinsLabel.Top = rewardTitleLabel.Bottom + 8;
                coinsImage.Right = coinsLabel.Left - 8;
                coinsImage.Top = coinsLabel.Top;
                
                right = coinsImage.Left - 8;
                bottom = coinsImage.Bottom;
            }
            if (experienceImage.Active)
            {
                experienceLabel.Right = right;
                experienceLabel.Top = rewardTitleLabel.Bottom + 8;
                experienceImage.Right = experienceLabel.Left - 8;
                experienceImage.Top = experienceLabel.Top;
                
                // Both icon rows share the same top and icon height, so bottom is the same
                // whichever row set it last.
                bottom = experienceImage.Bottom;
            }

            // The button and collected label both go 24 below the icon row, right-aligned with the
            // title. Only one of them can be active.
            if (claimButton.Active)
            {
                claimButton.Right = rewardTitleLabel.Right;
                claimButton.Top = bottom + 24;
            }

            if (claimedLabel.Active)
            {
                claimedLabel.Right = rewardTitleLabel.Right;
                claimedLabel.Top = bottom + 24;
            }
        }

        public override bool HasNodes()
        {
            // The header offers a navigation node only while the claim button is shown.
            return claimButton.Active;
        }

        public override void Navigation(UINavigation navigation, NavBox surroundings)
        {
            base.Navigation(navigation, surroundings);

            // The claim button links to each surrounding border node in all four directions.
            var node = navigation.Add(claimButton.ButtonComponent);
            node.Left(surroundings.Left);
            node.Right(surroundings.Right);
            node.Up(surroundings.Top);
            node.Down(surroundings.Bottom);
        }

        public override NavBox GetBorderNodes(UINavigation navigation)
        {
            var nodes = base.GetBorderNodes(navigation);
            
            // Without an active claim button the base border nodes are kept; otherwise the claim
            // button is the header's single border node.
            if (!claimButton.Active)
                return nodes;
            
            return new NavBox(
                navigation.Add(claimButton.ButtonComponent));
        }
    }
}
