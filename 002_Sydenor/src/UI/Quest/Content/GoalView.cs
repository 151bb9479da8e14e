/*
 * Shows one goal as a row: a completion icon and title/description on the left, a coin reward
 * next, and a claim button, call-to-action button or "collected" label on the right. Set fills the
 * text and chooses the completed or in-progress look. It leaves the completion test and
 * in-progress details to subclasses through IsGoalComplete and SetInProgress. Width decides
 * compact mode, which narrows the insets and reserved widths. SetPreferredHeight and
 * LayoutChildren use the same text column width, so the measured height matches the laid-out
 * content. LayoutChildren sizes the content, stacks it from the top and then centers it
 * vertically, through the overridable SetSizes, SetNaiveLayout and Recenter steps.
 */
using System;
using Sydenor.Backend.Goal.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Views;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using Color = UnityEngine.Color;
using UIView = PeldaRia.UI.UIView;

namespace Sydenor.UI.Quest.Content
{
    public class GoalView : UIView
    {
        /// <summary>
        /// Floor for SetPreferredHeight, used even when the content is shorter.
        /// </summary>
        private const int GoalViewHeight = 168;
        /// <summary>
        /// Rows narrower than 1180 units are compact: the icon inset drops from 64 to 32, the
        /// button column from 400 to 300 and the coin gap from 128 to 56.
        /// </summary>
        private const float CompactThreshold = 295f * 4f;

        private const float HorizontalInset = 32f;
        private const float VerticalInset = 24f;

        private const float CoinIconLabelSpace = 8f;
        private const float CoinIconSize = 40f;
        private const float CompletionIconSize = 56f;

        private const string IconComplete = "Images/Design3/QuestLog/icon-yes-circle";
        private const string IconInProgress = "Images/Design3/QuestLog/icon-check-empty";
        private const string IconCoin = "Images/Design3/QuestLog/coin";

        private bool CompactMode => Width < CompactThreshold;
        private float ReservedButtonWidth => this.CompactMode ? 600f / 2f : 1200f / 3f;
        private float CoinIconButtonSpace => this.CompactMode ? 56f : 128f;
        private float CompletionIconInset => this.CompactMode ? 64f / 2f : 64f;

        private static Sprite CompletedIcon => completedIcon ?? Resources.Load<Sprite>(IconComplete);
        private static Sprite IncompletedIcon => incompletedIcon ?? Resources.Load<Sprite>(IconInProgress);

        private static Sprite completedIcon, incompletedIcon;

        protected ProgressBarView ProgressBarView;

        protected UIImage completeIcon;
        protected UILabel coinsLabel;
        protected UILabel titleLabel;
        protected UILabel descriptionLabel;

        private UIImage coinIcon;
        private UILabel claimedLabel;

        public SimpleButton CtaButton { get; private set; }
        public SimpleButton ClaimButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Design3.Background.Canvas;

            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Text24ExtraBold, Colors.Design3.Text.Default);
            descriptionLabel = LabelFactory.Design3.Create(transform, "descriptionLabel", LabelStyles.Text20Bold,Colors.Design3.Text.Muted);
            // Takes the buttons' place once the reward is collected; it is centered and wrapped
            // because LayoutChildren trims it to the button column width.
            claimedLabel = LabelFactory.Design3.Create(transform, "claimedLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Subtle, I18n.Get("questLogRewardCollected"));
            claimedLabel.Alignment = TextAnchor.MiddleCenter;
            claimedLabel.EnableWordWrapping = true;

            CtaButton = ButtonFactory.Design3.Create(transform, "CtaButton", ButtonStyles.Tertiary.Large);
            CtaButton.Label.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
            ClaimButton = ButtonFactory.Design3.Create(transform, "ClaimButton", ButtonStyles.Accent.Large, I18n.Get("questLogCollectRewardButton"));
            ClaimButton.Label.OverflowMode = TMPro.TextOverflowModes.Ellipsis;

            completeIcon = UIRect.Create<UIImage>(transform, "completeIcon");
            completeIcon.Size = new Vector2(CompletionIconSize, CompletionIconSize);
            completeIcon.Sprite = IncompletedIcon;

            coinIcon = UIRect.Create<UIImage>(transform, "coinIcon");
            coinIcon.Size = new Vector2(CoinIconSize, CoinIconSize);
            coinIcon.Sprite = Resources.Load<Sprite>(IconCoin);
            coinsLabel = LabelFactory.Design3.Create(transform, "coinsLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Accent);

            ProgressBarView = UIRect.Create<ProgressBarView>(transform, "ProgressBarView");
        }

        public virtual void Set(GoalData goalData, Action ctaAction, Action claimAction, UnitSystem unitSystem)
        {
            titleLabel.Text = goalData.Title;
            descriptionLabel.Text = goalData.Description;

            // The || short-circuits, so IsGoalComplete is asked only when the goal is not
            // claimable, and a claimable goal always gets the completed look.
            if (goalData.IsClaimable || this.IsGoalComplete(goalData))
            {
                this.SetCompleteOrClaimable();
            }
            else
            {
                this.SetInProgress(goalData, unitSystem);
            }

            // Only buttons already active get an action, so SetClaim has to settle button
            // visibility before these checks; an inactive button keeps its previous action.
            if (CtaButton.Active)
            {
                CtaButton.Action = ctaAction;
            }
            if (ClaimButton.Active)
            {
                ClaimButton.Action = claimAction;
            }
        }

        /// <summary>
        /// The base throws, so any subclass whose non-claimable goals reach Set must override this.
        /// </summary>
        public virtual bool IsGoalComplete(GoalData goalData)
        {
            throw new NotImplementedException("Override in derrived class");
        }

        /// <summary>
        /// The right column has three exclusive states: claimed shows only the label, claimable
        /// shows only the claim button, and otherwise the CTA button appears only with a non-empty
        /// deep link. Claimed rows also dim the coin icon and amount to half alpha.
        /// </summary>
        protected void SetClaim(bool isClaimable, bool isClaimed, string deepLinkUrl)
        {
            claimedLabel.Active = isClaimed;
            ClaimButton.Active = !isClaimed & isClaimable;
            CtaButton.Active = !isClaimed && !isClaimable && !string.IsNullOrEmpty(deepLinkUrl);

            var newColor = Colors.White;
            newColor.a = isClaimed ? 0.5f : 1f;
            coinIcon.Color = newColor;
            var newColor2 = coinsLabel.Color;
            newColor2.a = isClaimed ? 0.5f : 1f;
            coinsLabel.Color = newColor2;
        }

        /// <summary>
        /// The base only restores the empty icon and ignores unitSystem.
        /// </summary>
        protected virtual void SetInProgress(GoalData goalData, UnitSystem unitSystem = UnitSystem.Metric)
        {
            completeIcon.Sprite = IncompletedIcon;
        }

        /// <summary>
        /// Hiding the bar also removes it from GetContentHeight and from layout.
        /// </summary>
        private void SetCompleteOrClaimable()
        {
            titleLabel.Color = Colors.Design3.Text.Subtle;
            titleLabel.FontStyle = TMPro.FontStyles.Strikethrough;
            descriptionLabel.Color = Colors.Design3.Text.Subtle;
            completeIcon.Sprite = CompletedIcon;
            ProgressBarView.Active = false;
        }

        /// <summary>
        /// Uses the same column width as LayoutChildren, where the coin icon's left edge minus an
        /// icon size and contentLeft gives the same sum. At Width 1400 both give
        /// 1400-32-400-128-40-56-184 = 560. The height is title + 8 + description, plus 24 + bar
        /// when the bar is active.
        /// </summary>
        private float GetContentHeight()
        {
            var iconSpace = CompletionIconInset + CompletionIconSize + CompletionIconInset;
            var mainContentWidth = Width - HorizontalInset - this.ReservedButtonWidth - this.CoinIconButtonSpace - CoinIconSize - CompletionIconSize - iconSpace;
            titleLabel.TrimSize(mainContentWidth);
            descriptionLabel.TrimSize(mainContentWidth);

            var contentHeight = titleLabel.Height + CoinIconLabelSpace + descriptionLabel.Height;

            if (ProgressBarView.Active)
            {
                ProgressBarView.TrimHeight();
                contentHeight += VerticalInset + ProgressBarView.Height;
            }

            return contentHeight;
        }

        /// <summary>
        /// Example: a title of 30 and a description of 24 give 62, plus 48 of insets is 110, so the
        /// 168 floor wins.
        /// </summary>
        public void SetPreferredHeight()
        {
            var contentHeight = GetContentHeight();
            Height = Mathf.Max(GoalViewHeight, contentHeight + (VerticalInset * 2));
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each button is clamped to the column width. Its label is clamped to the button's
            // inner width, so long text ends in the ellipsis set in Initialize.
            CtaButton.SetPreferredSize();
            CtaButton.Width = Mathf.Min(CtaButton.Width, ReservedButtonWidth);
            CtaButton.Label.Width = Mathf.Min(CtaButton.Label.Width, CtaButton.Width - CtaButton.LeftInset - CtaButton.RightInset);

            ClaimButton.SetPreferredSize();
            ClaimButton.Width = Mathf.Min(ClaimButton.Width, ReservedButtonWidth);
            ClaimButton.Label.Width = Mathf.Min(ClaimButton.Label.Width, ClaimButton.Width - ClaimButton.LeftInset - ClaimButton.RightInset);

            claimedLabel.TrimSize(ReservedButtonWidth);

            // The buttons and the label share one center, half a column left of the right inset;
            // at Width 1400 that is 1368 - 200 = 1168.
            var buttonRight = Width - HorizontalInset;
            var buttonRightCenter = buttonRight - ReservedButtonWidth / 2f;
            CtaButton.CenterX = buttonRightCenter;
            CtaButton.CenterY = Height / 2f;

            ClaimButton.CenterX = buttonRightCenter;
            ClaimButton.CenterY = Height / 2f;

            claimedLabel.CenterX = buttonRightCenter;
            claimedLabel.CenterY = Height / 2f;

            coinsLabel.TrimSize();
            // At Width 1400 the icon's right edge is 1168 - 200 - 128 = 840, and the amount starts
            // 8 units after it.
            coinIcon.Right = buttonRightCenter - ReservedButtonWidth / 2f - CoinIconButtonSpace;
            coinIcon.CenterY = Height / 2f;
            coinsLabel.CenterY = coinIcon.CenterY;
            coinsLabel.Left = coinIcon.Right + CoinIconLabelSpace;

            // Compact rows stack the amount under the icon, each shifted 24 units from the row's
            // center line.
            if (this.CompactMode)
            {
                coinIcon.CenterY -= VerticalInset;
                coinsLabel.CenterY += VerticalInset;
                coinsLabel.CenterX = coinIcon.CenterX;
            }

            completeIcon.Left = CompletionIconInset;
            completeIcon.CenterY = Height / 2f;

            // By default the description width is the remaining space between the complete/incomplete icon and the coins group
            var contentLeft = completeIcon.Right + CompletionIconInset;
            var mainContentWidth = coinIcon.Left - CompletionIconSize - contentLeft;

            // Sizing comes first because SetNaiveLayout puts the description under the title's
            // trimmed bottom.
            this.SetSizes(mainContentWidth);
            this.SetNaiveLayout(contentLeft);

            var contentHeight = GetContentHeight();
            // Example: Height 168 with 62 of content leaves 106, so everything moves down 53.
            var remainingSpace = Height - contentHeight;
            this.Recenter(remainingSpace);
        }

        protected virtual void SetSizes(float mainContentWidth)
        {
            titleLabel.TrimSize(mainContentWidth);
            descriptionLabel.TrimSize(mainContentWidth);

            if (ProgressBarView.Active)
            {
                ProgressBarView.TrimHeight();
                ProgressBarView.Width = mainContentWidth;
            }
        }

        protected virtual void SetNaiveLayout(float contentLeft)
        {
            titleLabel.Top = 0;
            titleLabel.Left = contentLeft;

            descriptionLabel.Top = titleLabel.Bottom + CoinIconLabelSpace;
            descriptionLabel.Left = contentLeft;

            if (ProgressBarView.Active)
            {
                ProgressBarView.Left = titleLabel.Left;
                ProgressBarView.Top = descriptionLabel.Bottom + VerticalInset;
            }
        }

        /// <summary>
        /// Adds one offset to every element, which keeps the spacing from SetNaiveLayout. A
        /// negative space, from content taller than the row, moves them up.
        /// </summary>
        protected virtual void Recenter(float space)
        {
            titleLabel.Top = titleLabel.Top + space / 2f;
            descriptionLabel.Top = descriptionLabel.Top + space / 2f;

            if (ProgressBarView.Active)
            {
                ProgressBarView.Top = ProgressBarView.Top + space / 2f;
            }
        }
    }
}
