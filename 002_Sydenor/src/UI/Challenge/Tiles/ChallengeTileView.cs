/*
 * Renders a challenge as a tile: a badge, an optional reward image with a gradient label tag under
 * it, sunbeams behind the badge for completed challenges, status tags, attribute rows and a
 * progress bar. Initialize builds every child view once, Set fills them from a
 * ChallengeTileContainer and flags a layout, and LayoutChildren applies visibility and then
 * positions everything. Set first resets the images to shared default textures, so a reused tile
 * does not keep the previous challenge's pictures. The contentReady and showReward flags and the
 * attribute views that Set stores are read later by the layout pass. Sizes and insets come from
 * properties that switch on whether the tile is large, medium or small.
 */
using IconPosition = Sydenor.UI.Common.Formatting.IconPosition;
using Sydenor.Backend.Challenge.Content;
using Sydenor.Backend.Challenge.Content.Container;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Translation;
using Sydenor.UI.Challenge.Common;
using Sydenor.UI.Challenge.Content;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Utils;
using Sydenor.UI.Common.Tiles.Widgets;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using UnityEngine;
using Gradients = PeldaRia.Utils.Drawing.Graphics2DUtils;

namespace Sydenor.UI.Challenge.Tiles
{
    public class ChallengeTileView : AdvancedTileView, ISettableTile<ChallengeTileContainer>
    {
        /// <summary>
        /// Textures shared by all instances; each is created lazily by its property below and then
        /// kept for later tiles.
        /// </summary>
        private static Texture defaultBadgeTexture;
        private static Texture defaultBlurredBackgroundTexture;
        private static Texture rewardTagGradientTexture;

        private TileTagView joinedTag;
        private TileTagView completedTag;
        private TileTagView comingSoonTag;
        private UIRect joinedRidersAttributeView;
        private UIRect progressAttributeView;

        protected UICachedRawImageView badgeImage;
        protected UICachedRawImageView rewardImage;
        protected UIRawImageView rewardTagBackground;
        protected UILabel rewardTagLabel;
        protected SunbeamsView sunbeams;
        protected ChallengeProgressBarView ProgressBarView;

        /// <summary>
        /// contentReady is false while Set runs and becomes true only at its end; showReward
        /// records whether the current challenge has a parts reward preview.
        /// </summary>
        private bool contentReady, showReward;

        private const float RewardTagSpacing = 4f;
        private const float RewardTagHorizontalPadding = 16f;
        private const float RewardTagHeight = 28f;

        #region Properties

        /// <summary>
        /// The ?? with assignment loads the resource on first access and returns the cached static
        /// texture afterwards.
        /// </summary>
        private static Texture DefaultBadge => defaultBadgeTexture ?? (defaultBadgeTexture = Resources.Load<Texture2D>("Images/Design3/Tiles/image-challenge-placehoder"));

        /// <summary>
        /// Built from DefaultBadge, so the first access also loads the badge; the blurred result is
        /// scaled to 100x100 and cached like the others.
        /// </summary>
        private static Texture DefaultBackground => defaultBlurredBackgroundTexture ?? (defaultBlurredBackgroundTexture = TextureBlur.GetBlurredTexture(DefaultBadge, new Vector2Int(100, 100), 5));

        private static Texture RewardTagGradient => rewardTagGradientTexture ?? (rewardTagGradientTexture = CreateRewardTagGradient());

        /// <summary>
        /// Size properties test LargeTile before MediumTile, so a large tile gets 220 here, a
        /// medium one 180 and any other 120.
        /// </summary>
        private float BadgeSize => LargeTile ? 220 : MediumTile ? 180 : (float)120;

        private float RewardSize => LargeTile ? 160 : MediumTile ? 144 : (float)90;

        /// <summary>
        /// Used as the badge's CenterY, measured down from the tile's top edge.
        /// </summary>
        private float BadgeAxisTopInset => LargeTile ? 282 : MediumTile ? 154 : (float)108;

        private float RewardAxisTopInset => LargeTile ? 266 : MediumTile ? 138 : (float)92;

        /// <summary>
        /// Small tiles fall back to 320, but SetViewsVisibility keeps sunbeams hidden on them.
        /// </summary>
        private float SunbeamsSize => LargeTile ? 400 : 320;

        private float LargeTileBadgeRightInset => LargeTile ? 85 : 0;

        private float LargeTileBadgeRightInsetWithReward => LargeTile ? 149 : 0;

        /// <summary>
        /// Applies to every non-large tile when a reward is shown: 56 on medium tiles and 32 on
        /// small ones.
        /// </summary>
        private float MediumTileBadgeLeftInsetWithReward => MediumTile ? 56 : 32;

        private float LargeTileRewardRightInset => LargeTile ? 21 : 0;

        private float MediumTileRewardRightInset => MediumTile ? 60 : 34;

        /// <summary>
        /// x is the progress bar's left and right margin; y is its distance from the bottom edge.
        /// </summary>
        private Vector2 GraphBottomLeftInset => LargeTile ? new Vector2(48f, 40f) : new Vector2(24f, 24f);

        protected override float TitleTrimSize => LargeTile ? 400f : base.TitleTrimSize;

        /// <summary>
        /// The tile reports ready only after the base view is ready and Set has run to completion.
        /// </summary>
        public override bool ContentReady => base.ContentReady && contentReady;

        public new ChallengeTileContainer Data
        {
            get => base.Data as ChallengeTileContainer;
            private set => base.Data = value;
        }

        #endregion

        /// <summary>
        /// A 256x1 horizontal strip that fades from transparent at both ends to 72% opacity between
        /// 20% and 80% of its width; it is stretched behind the reward tag label.
        /// </summary>
        private static Texture2D CreateRewardTagGradient()
        {
            var backgroundColor = Colors.Design3.NonContextual.DarkInkBlue.Default;

            return Gradients.CreateHorizontalLinearGradientTexture(256, 1,
                new[] { Colors.WithAlpha(backgroundColor, 0), Colors.WithAlpha(backgroundColor, 0.72f), Colors.WithAlpha(backgroundColor, 0.72f), Colors.WithAlpha(backgroundColor, 0) },
                new[] { 0f, 0.2f, 0.8f, 1f }
                );
        }

        #region Initialization

        /// <summary>
        /// Creates the three status tags and the image views once; reward views and sunbeams start
        /// hidden until Set and layout enable them.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            joinedTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("JoinedTag").ToUpper(), Colors.Design3.NonContextual.Eucalyptus.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default, Colors.Design3.NonContextual.DarkInkBlue.Default);

            completedTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("DoneTag").ToUpper(), Colors.Design3.NonContextual.JonquilYellow.Default,
                Colors.Design3.NonContextual.DarkInkBlue.Default, Colors.Design3.NonContextual.DarkInkBlue.Default);

            comingSoonTag = AddTag(null, I18n.Get("ComingSoonTag").ToUpper(), Colors.Design3.NonContextual.JeansBlue.Default, Colors.Design3.Text.OnColor);

            badgeImage = UIRect.Create<UICachedRawImageView>(transform, nameof(badgeImage));
            badgeImage.Texture = DefaultBadge;

            rewardImage = UIRect.Create<UICachedRawImageView>(transform, nameof(rewardImage));
            rewardImage.Texture = DefaultBadge;
            rewardImage.Active = false;

            rewardTagBackground = UIRect.Create<UIRawImageView>(transform, nameof(rewardTagBackground));
            rewardTagBackground.Texture = RewardTagGradient;
            rewardTagBackground.Active = false;

            rewardTagLabel = UIRect.Create<UILabel>(transform, nameof(rewardTagLabel));
            rewardTagLabel.Font = Fonts.Design3.HeadingPro.DoubleBold600;
            // The font size reuses the padding constant, so the tag text is 16.
            rewardTagLabel.FontSize = RewardTagHorizontalPadding;
            rewardTagLabel.Color = Colors.Design3.NonContextual.Orange.Default;
            rewardTagLabel.Alignment = TextAnchor.MiddleCenter;
            rewardTagLabel.Active = false;

            sunbeams = UIRect.Create<SunbeamsView>(transform, nameof(sunbeams));
            // Sunbeams take the badge's slot in the sibling order, ahead of the badge.
            sunbeams.SetSiblingIndex(badgeImage.GetSiblingIndex());
            sunbeams.Active = false;

            backgroundImage.Texture = DefaultBackground;
            backgroundImage.Blurred = true;

            ProgressBarView = UIRect.Create<ChallengeProgressBarView>(transform, nameof(ProgressBarView));
        }

        /// <summary>
        /// contentReady is cleared first so the tile is not ready while being refilled; a null
        /// challenge returns early, leaving it false and the previous Data in place.
        /// </summary>
        public void Set(ChallengeTileContainer dataContainer, global::PeldaRia.Utils.Units.UnitSystem unitSystem)
        {
            contentReady = false;

            var challenge = dataContainer.Data.Data;

            if (challenge == null)
            {
                return;
            }

            showReward = challenge.PartRewardsPreview != null;

            Data = dataContainer;

            SetDetailPageAddress(new ChallengeDetailScreenAddress(challenge.Id));
            SetTitle(challenge.Title);
            SetSubtitle(ChallengeTimeHelper.GetChallengeTimeStatusText(challenge, false));
            // The joined tag is hidden once the challenge is completed; coming soon shows while
            // the start date is later than the current UTC time.
            joinedTag.Active = challenge.IsSigned && !challenge.IsCompleted;
            completedTag.Active = challenge.IsCompleted;
            comingSoonTag.Active = challenge.DateFrom > System.DateTime.UtcNow;

            joinedTag.Set(I18n.Get("JoinedTag"));
            completedTag.Set(I18n.Get("DoneTag"));

            var formatter = new ChallengeFormatter(challenge);

            // Attributes are cleared so a reused tile does not accumulate rows; the first two are
            // kept so small tiles can hide them.
            ClearAttributes();
            joinedRidersAttributeView = AddAttribute(formatter.JoinedRiders, true, IconPosition.Top);
            progressAttributeView = AddAttribute(formatter.Progress, true, IconPosition.Top);
            AddAttribute(formatter.Experience, true, IconPosition.Top);
            AddAttribute(formatter.Coins, true, IconPosition.Top);

            // Resets to placeholders before the new URLs are assigned, so nothing from a
            // previously shown challenge remains.
            SetBackgroundImage(null);
            badgeImage.Url = null;
            badgeImage.Texture = DefaultBadge;
            badgeImage.SetSiblingIndex(titleLabel.GetSiblingIndex());
            backgroundImage.Texture = DefaultBackground;
            rewardImage.Url = null;

            badgeImage.Url = challenge.LogoUrl;
            // This is provisional; SetViewsVisibility sets it again at layout time based on tile
            // size.
            sunbeams.Active = challenge.IsCompleted;

            // Orders the reward views ahead of the badge, with the tag label placed right after
            // its background.
            if (showReward)
            {
                rewardTagLabel.Text = I18n.Get("AchievementDetailRewardTitle");
                rewardImage.SetSiblingIndex(badgeImage.GetSiblingIndex() - 1);
                rewardImage.Url = challenge.PartRewardsPreview.ImageUrl;
                rewardTagBackground.SetSiblingIndex(rewardImage.GetSiblingIndex());
                rewardTagLabel.SetSiblingIndex(rewardTagBackground.GetSiblingIndex() + 1);
            }

            // The background uses the same logo URL; it was marked blurred in Initialize.
            backgroundImage.Url = challenge.LogoUrl;
            SetProgressView(challenge);
            NeedsLayoutChildren = true;
            contentReady = true;
        }

        /// <summary>
        /// The progress bar appears only for a challenge the user has joined and not yet completed.
        /// </summary>
        private void SetProgressView(ChallengeItem challenge)
        {
            if (challenge.IsSigned == false || challenge.IsCompleted)
            {
                ProgressBarView.Active = false;
                return;
            }

            ProgressBarView.Active = true;
            ProgressBarView.Set(challenge);
        }
        #endregion

        /// <summary>
        /// Runs at the start of every layout because the tile size can differ between passes; small
        /// tiles hide the joined riders and progress attributes and the sunbeams.
        /// </summary>
        private void SetViewsVisibility()
        {
            var isLargeOrMediumTile = LargeTile || MediumTile;

            joinedRidersAttributeView.Active = isLargeOrMediumTile;
            progressAttributeView.Active = isLargeOrMediumTile;
            sunbeams.Active = isLargeOrMediumTile && Data.Data.Data.IsCompleted;

            rewardImage.Active = showReward;
            rewardTagBackground.Active = showReward;
            rewardTagLabel.Active = showReward;
        }

        /// <summary>
        /// Small tiles have no room for the subtitle, so it is hidden rather than laid out.
        /// </summary>
        protected override void LayoutSubtitleLabel()
        {
            if (LargeTile || MediumTile)
            {
                base.LayoutSubtitleLabel();
            }
            else
            {
                subtitleLabel.Active = false;
            }
        }

        /// <summary>
        /// Visibility is applied first so the later steps see current Active states;
        /// LayoutRewardTag runs after LayoutImages because it positions the tag from the reward
        /// image's bottom.
        /// </summary>
        protected override void LayoutChildren()
        {
            SetViewsVisibility();
            base.LayoutChildren();
            LayoutImages();
            LayoutProgressView();
            LayoutRewardTag();
        }

        /// <summary>
        /// Width is set first so the horizontal placement and centring use the final size; sunbeams
        /// are centred only after the badge's position is final.
        /// </summary>
        protected void LayoutImages()
        {
            badgeImage.SetWidthPreserveAspect(BadgeSize);

            if (showReward)
            {
                LayoutBadgeAndReward();
            }
            else
            {
                LayoutBadge();
            }

            badgeImage.CenterY = BadgeAxisTopInset;

            sunbeams.Size = new Vector2(SunbeamsSize, SunbeamsSize);
            sunbeams.Center = badgeImage.Center;
        }

        /// <summary>
        /// Large tiles right-align the badge 85 from the right edge; other tiles centre it.
        /// </summary>
        protected void LayoutBadge()
        {
            if (LargeTile)
            {
                badgeImage.Right = Width - LargeTileBadgeRightInset;
            }
            else
            {
                badgeImage.CenterX = Width / 2f;
            }
        }

        /// <summary>
        /// Example: a medium tile 600 wide gets the badge's left edge at 56 and the reward's right
        /// edge at 600 - 60 = 540.
        /// </summary>
        protected void LayoutBadgeAndReward()
        {
            rewardImage.SetWidthPreserveAspect(RewardSize);

            if (LargeTile)
            {
                badgeImage.Right = Width - LargeTileBadgeRightInsetWithReward;
                rewardImage.Right = Width - LargeTileRewardRightInset;
            }
            else
            {
                badgeImage.Left = MediumTileBadgeLeftInsetWithReward;
                rewardImage.Right = Width - MediumTileRewardRightInset;
            }

            rewardImage.CenterY = RewardAxisTopInset;
        }

        /// <summary>
        /// Skipped while the reward or its tag is hidden. Example: a label trimmed to 120 wide
        /// gives a 152 by 28 background whose top sits 4 below the reward image, both centred on
        /// the reward.
        /// </summary>
        protected void LayoutRewardTag()
        {
            if (!rewardTagBackground.Active || !rewardImage.Active)
            {
                return;
            }

            rewardTagLabel.TrimSize();
            var backgroundWidth = rewardTagLabel.Width + RewardTagHorizontalPadding * 2;
            rewardTagBackground.Width = backgroundWidth;
            rewardTagBackground.Height = RewardTagHeight;
            rewardTagBackground.Top = rewardImage.Bottom + RewardTagSpacing;
            rewardTagBackground.CenterX = rewardImage.CenterX;

            rewardTagLabel.CenterX = rewardTagBackground.CenterX;
            rewardTagLabel.CenterY = rewardTagBackground.CenterY;
        }

        /// <summary>
        /// Example: a large tile 800 by 600 gives a bar 800 - 96 = 704 wide, left at 48, bottom at
        /// 560.
        /// </summary>
        protected void LayoutProgressView()
        {
            ProgressBarView.Width = Width - 2 * GraphBottomLeftInset.x;
            ProgressBarView.TrimHeight();
            ProgressBarView.Left = GraphBottomLeftInset.x;
            ProgressBarView.Bottom = Height - GraphBottomLeftInset.y;
            ProgressBarView.NeedsLayoutChildren = true;
        }
    }
}
