/*
 * Builds a full-screen completion overlay with a title, a subtitle with an optional badge, up to
 * eight reward tiles and a continue button, and plays a timed entrance sequence. Callers fill it
 * through the public setters and Add*Reward methods. Each change sets NeedsLayoutChildren, so
 * LayoutChildren recomputes every position. Animate, started from Start, moves the badge and
 * labels from the middle to the top, fades the rewards in one after another, then fades in and
 * enables the button. When animationState reaches Finished, LayoutChildren switches from the
 * centred arrangement to the top-aligned one in AnimationFinishedLayout.
 */
using System.Collections;
using System.Collections.Generic;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;

using PeldaRia.UI;
using UnityEngine;
using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.CompletionScreen
{
    public class CompletionOverlayScreen : OverlayScreenWithNavigation, IScaling<DashboardScaling>
    {
        protected enum AnimationState
        {
            NotStarted,
            Running,
            Finished
        }

        /// <summary>
        /// Timings in seconds that Animate adds up to schedule each stage. One reward tile plus one
        /// gap, 0.5 + 0.2, equals the 0.7 s pause in AnimateRewards.
        /// </summary>
        private const float AppearAnimationDuration = 1f;
        private const float TextStillAtCenterDuration = 1f;
        private const float TextAnimationDuration = 1f;
        private const float RewardAnimationDuration = 0.5f;
        protected const float ButtonAnimationDuration = 1f;
        private const float BetweenAnimationsDelay = 0.2f;

        /// <summary>
        /// At 0.01 turns per second, Update turns the background 3.6 degrees per second, one full
        /// turn every 100 seconds.
        /// </summary>
        private const float BackgroundRotationsPerSecond = 0.01f;

        private const float RewardsVerticalOffset = 48f;
        private const float MessageVerticalOffset = 52f;
        private const float BadgeHorizontalSpacing = 16f;
        private const float BadgeVerticalSpacing = 24f;
        private const float BadgeSize = 80f;
        protected const float Inset = 80f;
        private const float MinimalSpace = 80f;

        /// <summary>
        /// Bounds of the title's auto-sizing. The title can start as large as 220 and ends fixed at
        /// 120, and AnimateLabels scales its box by their ratio 120/220, about 0.545.
        /// </summary>
        private const float MessageInitialFontSize = 220f;
        private const float MessageFinalFontSize = 120f;

        /// <summary>
        /// At most 4 tiles per row and 2 rows, so CreateRewardView drops any reward past the
        /// eighth. RewardsRowOffset is the gap added between the two rows.
        /// </summary>
        private const int MaxRewardsInRow = 4;
        private const int MaxRewardRows = 2;
        private const int RewardsRowOffset = 20;
        
        protected UICachedRawImageView badge;
        protected UIRawImage backgroundEffect;
        private UIRect content;
        private UIRect rewardsBox;

        /// <summary>
        /// Reward tiles in the order they were added. That order fixes each tile's row and column
        /// and the order in which they fade in.
        /// </summary>
        private List<RewardView> Rewards { get; set; } = new();

        /// <summary>
        /// Set to Finished at the end of Animate. LayoutChildren checks it to choose the final
        /// top-aligned layout.
        /// </summary>
        protected AnimationState animationState = AnimationState.NotStarted;
        
        protected UILabel titleLabel;
        private UILabel subTitleLabel;

        private SimpleButton continueButton;

        /// <summary>
        /// The screen starts fully transparent and fades in during AppearAnimation, and clicks on
        /// the backdrop do not close it. The rewards box, badge, labels and button are children of
        /// content, so scaling content in LayoutChildren scales them together, while the background
        /// effect hangs off the screen itself.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            Alpha = 0f;
            CloseOnClick = false;
            BackgroundColor = Design3.Background.OverlayDialog;

            content = Create<UIRect>(transform, "content");
            content.RectTransform.pivot = new Vector2(0.5f, 0.5f);
            rewardsBox = Create<UIRect>(content.transform, "rewardsBox");

            CreateBackgroundEffect();
            CreateBadge();

            subTitleLabel = LabelFactory.Design3.Create(content.transform, "subTitleLabel",
                LabelStyles.Display48.With(alignment: TextAnchor.MiddleCenter),
                Design3.Text.Default);
            subTitleLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;

            CreateTitleLabel();

            // The default button action only closes the screen; SetAction replaces it.
            CreateButton(I18n.Get("CompletionScreenContinueLabel"), Close);

            NeedsLayoutChildren = true;
        }

        protected override void Start()
        {
            base.Start();

            StartCoroutine(Animate());
        }

        protected override void Update()
        {
            base.Update();
            // A negative angle around z turns the effect clockwise, and multiplying by the frame
            // time keeps the speed independent of frame rate.
            backgroundEffect.transform.Rotate(
                new Vector3(0, 0, Time.deltaTime * BackgroundRotationsPerSecond * -360), Space.Self);
        }

        protected override void InnerNavigation(UINavigation navigation)
        {
            // The continue button is the only navigation target and gets default focus.
            navigation.Default = navigation.Add(continueButton.ButtonComponent);
        }

        private void CreateBackgroundEffect()
        {
            backgroundEffect = Create<UIRawImage>(transform, "backgroundEffect");
            backgroundEffect.Texture = Resources.Load<Texture2D>("Images/Design3/CompletionScreen/background-effect");
            backgroundEffect.RectTransform.pivot = new Vector2(0.5f, 0.5f);
        }

        private void CreateBadge()
        {
            badge = Create<UICachedRawImageView>(content.transform, "badge");
            badge.Size = new Vector2(BadgeSize, BadgeSize);
            badge.Texture = Resources.Load<Texture2D>("Images/Design3/Tiles/image-challenge-placehoder");
            badge.Hidden = true;
        }

        protected virtual void CreateTitleLabel()
        {
            titleLabel = LabelFactory.Design3.Create(
                content.transform, 
                "titleLabel", 
                LabelStyles.Display220,
                Design3.Text.Accent);
            // Auto-sizing fits the title between 120 and 220 while it sits in the middle. The
            // top-centre pivot keeps its top edge in place when AnimateLabels shrinks its box.
            titleLabel.EnableAutoSizing = true;
            titleLabel.FontSizeMax = MessageInitialFontSize;
            titleLabel.FontSizeMin = MessageFinalFontSize;
            titleLabel.RectTransform.pivot = new Vector2(0.5f, 1f);
            titleLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
        }

        private void CreateButton(string text, System.Action action)
        {
            continueButton = ButtonFactory.Design3.Create(
                content.transform,
                "continueButton",
                ButtonStyles.Accent.XLarge.With(minWidth: 95),
                text,
                action: () => { action?.Invoke(); });
            // Invisible and not clickable until the fade in AnimateButton completes, so the
            // overlay cannot be dismissed mid-sequence.
            continueButton.Alpha = 0f;
            continueButton.Label.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
            continueButton.Interactable = false;
        }

        public void SetAction(string text, System.Action action)
        {
            continueButton.Text = text;
            // Close runs before the caller's action. A null action just closes the screen.
            continueButton.Action = () =>
            {
                Close();
                action?.Invoke();
            };
        }

        private void CreateRewardView(
            string goName, 
            string text,
            Color textColor, 
            LabelStyle style,
            string iconPath = null,
            string imageUrl = null)
        {
            // Guard against a ninth tile: once 8 rewards are stored, the call is ignored.
            if (MaxRewardsInRow * MaxRewardRows <= Rewards.Count)
                return;

            var rewardView = Create<RewardView>(rewardsBox.transform, goName);
            // A non-empty iconPath wins and loads a sprite from Resources; otherwise the tile uses
            // imageUrl, which may also be null.
            if (!string.IsNullOrEmpty(iconPath))
                rewardView.Set(text, Resources.Load<Sprite>(iconPath));
            else
                rewardView.Set(text, imageUrl);
            LabelFactory.Design3.Style(rewardView.Label, style, textColor);
            rewardView.TrimSize();
            rewardView.Alpha = 0f;
            // Left-middle pivot. LayoutChildren sets only the horizontal centre, and AnimateReward
            // animates the vertical position.
            rewardView.RectTransform.pivot = new Vector2(0f, 0.5f);

            Rewards.Add(rewardView);

            NeedsLayoutChildren = true;
        }

        public void AddCoinsReward(int? amount)
        {
            // Null and zero amounts add no tile; for example, 150 becomes the label "+150".
            if (amount == null || amount == 0)
                return;

            CreateRewardView(
                "coinsView",
                "+" + amount.Value.ToString(),
                Design3.NonContextual.JonquilYellow.Default,
                LabelStyles.Text64ExtraBold.With(alignment: TextAnchor.MiddleCenter),
                "Images/Design3/CompletionScreen/icon-coin-big");
        }

        public void AddExperienceReward(int? amount)
        {
            if (amount == null || amount == 0)
                return;

            CreateRewardView(
                "expView",
                "+" + amount.Value.ToString(),
                Design3.NonContextual.Eucalyptus.Default,
                LabelStyles.Text64ExtraBold.With(alignment: TextAnchor.MiddleCenter),
                "Images/Design3/CompletionScreen/icon-xp-big");
        }

        public void AddIconReward(string title, string iconPath)
        {
            // Skipped only when both the title and the icon path are empty, so a tile with just
            // text or just an icon is still added.
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(iconPath))
                return;

            CreateRewardView(
                "rewardView",
                title,
                Design3.Text.Default,
                LabelStyles.Display48.With(alignment: TextAnchor.MiddleCenter),
                iconPath);
        }

        public void AddPartReward(string title, string partImageUrl, string partCategory)
        {
            // The category placeholder is used only when no image URL is given. A null URL with
            // category "wheels" picks the wheelset placeholder, and an unknown category yields
            // null.
            string placeholderPath = partImageUrl == null
                ? GetPlaceholderPathByCategory(partCategory)
                : null;

            // Nothing is added when there is no title, no URL and no placeholder.
            if (string.IsNullOrEmpty(title) && string.IsNullOrEmpty(partImageUrl) && string.IsNullOrEmpty(placeholderPath))
                return;

            CreateRewardView(
                "rewardView",
                title,
                Design3.Text.Default,
                LabelStyles.Display48.With(alignment: TextAnchor.MiddleCenter),
                placeholderPath,
                partImageUrl);
        }

        private string GetPlaceholderPathByCategory(string category)
        {
            // Exact, case-sensitive match on the category string; any other value, including null,
            // falls to the null arm.
            return category switch
            {
                "jersey" => "Images/Design3/CompletionScreen/jersey-placeholder",
                "frame" => "Images/Design3/CompletionScreen/frame-placeholder",
                "wheels" => "Images/Design3/CompletionScreen/wheelset-placeholder",
                _ => null
            };
        }

        public void SetSubTitle(string subtitle)
        {
            // Empty values leave the current text untouched rather than clearing it.
            if (string.IsNullOrEmpty(subtitle))
                return;

            subTitleLabel.Text = subtitle;

            NeedsLayoutChildren = true;
        }

        public void SetTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
                return;

            titleLabel.Text = title;

            NeedsLayoutChildren = true;
        }

        public void SetBadge(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;

            // Active is checked by LayoutChildren to reserve room for the badge beside the
            // subtitle.
            badge.Url = url;
            badge.Active = true;

            NeedsLayoutChildren = true;
        }

        public void SetIconBadge(string iconPath)
        {
            if (string.IsNullOrEmpty(iconPath))
                return;

            badge.Url = null;
            badge.Texture = Resources.Load<Texture2D>(iconPath);
            badge.Active = true;

            NeedsLayoutChildren = true;
        }

        protected virtual IEnumerator Animate()
        {
            // Requests a layout and waits one frame, so positions are computed before
            // AppearAnimation and AnimateLabels read them.
            NeedsLayoutChildren = true;
            yield return null;

            AppearAnimation();

            // Timeline: 1 s to appear plus 1 s held in the middle, then 1 s of label movement plus
            // a 0.2 s gap before the rewards start.
            yield return new WaitForSeconds(AppearAnimationDuration + TextStillAtCenterDuration);
            AnimateLabels();
            yield return new WaitForSeconds(TextAnimationDuration + BetweenAnimationsDelay);

            StartCoroutine(AnimateRewards());
            // Each tile takes 0.5 s, with 0.2 s gaps between tiles; for example, 3 tiles give 1.5
            // + 0.4 = 1.9 s, plus 0.2 s before the button. With no rewards, the -0.2 and +0.2
            // cancel to no wait.
            var rewardsDelay = Rewards.Count * RewardAnimationDuration +
                (Rewards.Count - 1) * BetweenAnimationsDelay;
            yield return new WaitForSeconds(rewardsDelay + BetweenAnimationsDelay);

            AnimateButton();
            yield return new WaitForSeconds(ButtonAnimationDuration);
            // Finished, followed by a new layout pass, moves everything into the final positions
            // from AnimationFinishedLayout.
            animationState = AnimationState.Finished;
            NeedsLayoutChildren = true;
        }

        protected void AppearAnimation()
        {
            // Content starts at double its scale and the background at 2x. Both shrink back to
            // normal while the whole screen fades from 0 to 1 over the same second.
            var originalScale = content.Scale;
            content.Scale *= 2;
            backgroundEffect.Scale = Vector2.one * 2;
            SetAlphaAnimated(1f, AppearAnimationDuration);
            content.SetScaleAnimated(originalScale, AppearAnimationDuration);
            backgroundEffect.SetScaleAnimated(Vector2.one, AppearAnimationDuration);
        }

        protected void AnimateButton()
        {
            continueButton.SetAlphaAnimated(1f, ButtonAnimationDuration, () =>
            {
                continueButton.Interactable = true;
            });
        }

        private IEnumerator AnimateRewards()
        {
            // Tiles start 0.7 s apart, which is one 0.5 s animation plus the 0.2 s gap; there is
            // no wait after the last tile.
            for (var i = 0; i < Rewards.Count; i++)
            {
                AnimateReward(Rewards[i], i);
                if (i < Rewards.Count - 1)
                    yield return new WaitForSeconds(0.7f);
            }
        }

        private void AnimateReward(RewardView reward, int rewardIndex)
        {
            // Target y inside rewardsBox: first-row tiles centre at half a tile height, and
            // second-row tiles one row lower plus the 20 offset. With 390-high tiles, that gives
            // 195 and 605.
            var centerY = rewardIndex < MaxRewardsInRow
                ? reward.Height * 0.5f
                : reward.Height * 1.5f + RewardsRowOffset;
            
            reward.SetPositionAnimated(
                new Vector2(
                    reward.Position.x,
                    centerY),
                RewardAnimationDuration);
            
            reward.SetAlphaAnimated(1f, RewardAnimationDuration);
        }

        private void AnimateLabels()
        {
            // Final positions: the badge top at Inset (80), the subtitle centred in the 80-high
            // badge band, so a 70-high subtitle sits at 85, and the title below at 80 + 80 + 24 =
            // 184, keeping its current horizontal centre.
            var badgeFinalPosition = new Vector2(badge.Left, Inset);
            var subTitleFinalPosition =
                new Vector2(subTitleLabel.Left, Inset + (BadgeSize - subTitleLabel.Height) * 0.5f);
            var titleFinalPosition = new Vector2(titleLabel.CenterX, Inset + BadgeSize + BadgeVerticalSpacing);
            var coef = titleLabel.FontSizeMin / titleLabel.FontSizeMax;

            subTitleLabel.SetPositionAnimated(subTitleFinalPosition, TextAnimationDuration);
            badge.SetPositionAnimated(badgeFinalPosition, TextAnimationDuration);
            titleLabel.SetPositionAnimated(
                titleFinalPosition,
                TextAnimationDuration);
            // The title box shrinks by 120/220 in step with the font range. When the shrink ends,
            // auto-sizing is switched off, the font is fixed at 120, and the box is trimmed and
            // capped to the screen width minus both insets.
            titleLabel.SetSizeAnimated(
                titleLabel.Size * coef, 
                TextAnimationDuration,
                () =>
                {
                    titleLabel.EnableAutoSizing = false;
                    titleLabel.FontSize = titleLabel.FontSizeMin;
                    titleLabel.TrimSize();
                    titleLabel.Width = Mathf.Min(titleLabel.Width, Width - Inset * 2);
                });
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Moved to the first sibling slot so it draws behind everything else. A square as wide
            // as the screen diagonal covers the screen at any rotation; 1920 by 1080 gives about
            // 2203.
            backgroundEffect.SetAsFirstSibling();
            var radius = Mathf.Sqrt(Width * Width + Height * Height);
            backgroundEffect.Size = Vector2.one * radius;
            backgroundEffect.Position = Size * 0.5f;

            // The button may take at most half the screen width. The subtitle has a fixed height
            // of 70 and is trimmed to its text, but no wider than the screen minus 160.
            continueButton.MaxWidth = Width * 0.5f;
            continueButton.SetPreferredSize();
            subTitleLabel.Height = 70f;
            subTitleLabel.TrimWidth();
            subTitleLabel.Width = Mathf.Min(subTitleLabel.Width, Width - Inset * 2);
            titleLabel.TrimSize();

            if (Rewards.Count > 0)
            {
                // One row of 390-high tiles needs 410 with the offset, and two rows need 800. The
                // width is the tiles' total, at most 4 x 440, but never less than the screen
                // width.
                rewardsBox.Height = Rewards[0].Height * (Rewards.Count <= MaxRewardsInRow ? 1 : 2) + RewardsRowOffset;
                rewardsBox.Width = Mathf.Max(System.MathF.Min(Rewards.Count, MaxRewardsInRow) * Rewards[0].Width, Width);
            }

            // Content height reserves the badge, the gap, the final title size, the rewards, the
            // button, both insets and two minimal spaces, so it is sized for the end state of the
            // animation.
            content.Height = BadgeSize + BadgeVerticalSpacing + MessageFinalFontSize
                             + rewardsBox.Height
                             + continueButton.Height
                             + Inset * 2 + MinimalSpace * 2;
            // Content width is the widest of the rewards, the title, and the subtitle plus badge
            // and spacing when the badge is active.
            content.Width = Mathf.Max(
                rewardsBox.Width,
                titleLabel.Width,
                subTitleLabel.Width + (badge.Active ? badge.Width + BadgeHorizontalSpacing : 0f));

            // If the content does not fit, it is scaled uniformly by the tighter ratio; for
            // example, content 2400 wide on a 1920-wide screen gives 0.8 when height is not
            // tighter. Otherwise it keeps scale 1 and stretches to the screen height.
            if (Height < content.Height || Width < content.Width)
            {
                var coef = Mathf.Min(Width / content.Width, Height / content.Height);
                content.Scale = Vector2.one * coef;
            }
            else
            {
                content.Scale = Vector3.one;
                content.Height = Height;
            }

            content.CenterX = Width * 0.5f;
            content.CenterY = Height * 0.5f;

            // Positions from here on are in content's local space, so they use content.Width and
            // content.Height.
            titleLabel.CenterX = content.Width * 0.5f;

            rewardsBox.CenterX = content.Width * 0.5f;
            rewardsBox.CenterY = content.Height * 0.5f + RewardsVerticalOffset;

            for (var i = 0; i < Rewards.Count; i++)
            {
                // Each tile is offset from the box centre by GetRewardCenterXOffset, so the tiles
                // of each row are centred as a group.
                Rewards[i].CenterX = rewardsBox.CenterX + GetRewardCenterXOffset(i);
            }

            if (animationState == AnimationState.Finished)
            {
                AnimationFinishedLayout();
            }
            else
            {
                // Until the sequence finishes, the title sits just below the middle, with the
                // badge and subtitle above it.
                titleLabel.CenterY = content.Height * 0.5f + MessageVerticalOffset;
                badge.Bottom = titleLabel.Top - BadgeVerticalSpacing;
                subTitleLabel.CenterY = badge.CenterY;
            }

            if (badge.Active)
            {
                badge.CenterY = subTitleLabel.CenterY;
                // Shifting the subtitle right by half of the badge width plus spacing, then
                // putting the badge to its left, centres the pair; an 80-wide badge moves the
                // subtitle 48 to the right.
                subTitleLabel.CenterX = (content.Width + badge.Width + BadgeHorizontalSpacing) * 0.5f;
                badge.Right = subTitleLabel.Left - BadgeHorizontalSpacing;
            }
            else
            {
                subTitleLabel.CenterX = content.Width * 0.5f;
            }
           
            // The button is anchored Inset above content's bottom edge in every state.
            continueButton.Bottom = content.Height - Inset;
            continueButton.CenterX = content.Width * 0.5f;
        }

        protected virtual void AnimationFinishedLayout()
        {
            // Final layout: the title keeps its fixed 120 font, trimmed and capped to the screen
            // width minus the insets, under the badge row at the top.
            titleLabel.TrimSize();
            titleLabel.Width = Mathf.Min(titleLabel.Width, Width - Inset * 2);
            badge.Top = Inset;
            subTitleLabel.CenterY = badge.CenterY;
            titleLabel.Top = badge.Bottom + BadgeVerticalSpacing;
        }

        public float GetRewardCenterXOffset(int rewardIndex)
        {
            // A tile's index within its row and the number of tiles in that row give an offset
            // centred on zero. With 3 tiles 440 wide, indices 0, 1 and 2 map to -440, 0 and 440;
            // with 6 tiles, index 5 is second in a 2-tile row and gets 220.
            var firstRow = rewardIndex < MaxRewardsInRow;
            var segmentIndex = firstRow
                ? rewardIndex
                : rewardIndex - MaxRewardsInRow;
            var latestSegmentCount = firstRow
                ? Mathf.Min(Rewards.Count, MaxRewardsInRow)
                : Rewards.Count - MaxRewardsInRow;
            var rewardWidth = Rewards[rewardIndex].Width;
            return segmentIndex * rewardWidth
                - ((latestSegmentCount - 1) / 2f) * rewardWidth;
        }
    }
}
