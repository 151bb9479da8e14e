/*
 * Renders one achievement as a tile. The parts are a blurred copy of the badge as background, the
 * badge itself, an optional reward image, outdoor/done/locked tags, coin and point attributes, and
 * a progress bar. Set resets every image to a bundled placeholder texture before assigning the new
 * URL, so a reused tile starts from the placeholder. The progress bar appears only for
 * achievements that are unlocked and not yet completed. Layout runs in a fixed order: the reward
 * image first, then the badge, whose position depends on whether the reward is shown, then the
 * progress bar.
 */
using System;
using Sydenor.Backend.Achievement;
using Sydenor.Backend.Achievement.Content.Container;
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.UI.Achievement.Content;
using Sydenor.UI.Achievement.Tiles.Widgets;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Utils;
using Sydenor.UI.Common.Tiles.Widgets;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using IconPosition = Sydenor.UI.Common.Formatting.IconPosition;

namespace Sydenor.UI.Achievement.Tiles {
    public class AchievementTileView : AdvancedTileView, ISettableTile<AchievementTileContainer> {

        public const string RewardPath = "Images/Design3/TrialChallenge/welcome-challenge-jersey";
        
        private TileTagView outdoorTag;
        private TileTagView doneTag;
        private TileTagView lockedTag;

        private UICachedRawImageView badgeImage;
        private UICachedRawImageView rewardImage;

        private AchievementProgressView progressView;

        private static Texture defaultBadgeTexture;
        private static Texture DefaultBadge => Resources.Load<Texture2D>("Images/Design3/Tiles/image-achievement-placehoder");
        private static Texture defaultRewardImage;
        /// <summary>
        /// The reward placeholder is loaded once and cached in a static field shared by every tile.
        /// </summary>
        private static Texture DefaultReward => defaultRewardImage ?? (defaultRewardImage = Resources.Load<Texture2D>(RewardPath));
        
        private static Texture defaultBlurredBackgroundTexture;
        /// <summary>
        /// The background placeholder is a 100 × 100 blurred copy (radius 5) of the badge
        /// placeholder. It is computed on first use and then shared.
        /// </summary>
        private static Texture DefaultBackground => defaultBlurredBackgroundTexture ?? (defaultBlurredBackgroundTexture = TextureBlur.GetBlurredTexture(DefaultBadge, new Vector2Int(100, 100), 5f));

        /// <summary>
        /// The badge is 220 on large tiles, 180 on medium and 120 otherwise. The reward image is
        /// 280, 200 and 120 for the same sizes.
        /// </summary>
        private float BadgeSize => LargeTile ? 220 : MediumTile ? 180 :120 ;
        private float RewardSize => LargeTile ? 280 : MediumTile ? 200 :120 ;
        
        public new AchievementTileContainer Data {
            get => base.Data as AchievementTileContainer;
            set => base.Data = value;
        }

        protected override void Initialize() {
            base.Initialize();
            
            outdoorTag = AddTag(
                null,
                I18n.Get("OutdoorTag").ToUpper(),
                Colors.Design3.Background.Canvas,
                Colors.Design3.Text.Default);
            
            doneTag = AddTag(
                "Images/Design3/Tiles/icon-tag-checkmark",
                I18n.Get("DoneTag").ToUpper(),
                Colors.Design3.NonContextual.JonquilYellow.Default,
                Colors.Design3.Text.OnColor,
                Colors.Design3.Text.OnColor);
            doneTag.Hidden = true;
            

            lockedTag = AddTag(
                "Images/Design3/Tiles/icon-lock",
                I18n.Get("LockedTag").ToUpper(),
                Colors.Design3.Background.Canvas,
                Colors.Design3.Text.Muted,
                Colors.Design3.Text.Muted);
            lockedTag.Hidden = true;

            rewardImage = Create<UICachedRawImageView>(transform, "rewardImage");
            rewardImage.Texture = DefaultReward;
            // The reward is created before the badge, so the badge, as a later sibling, draws over
            // it. The reward's 40% alpha keeps it in the background.
            rewardImage.Alpha = 0.4f;
            
            badgeImage = Create<UICachedRawImageView>(transform, "badgeImage");
            badgeImage.Texture = DefaultBadge;
            backgroundImage.Texture = DefaultBackground;
            backgroundImage.Blurred = true;

            
            
            progressView = Create<AchievementProgressView>(transform, "progressView");
            // The progress bar stays hidden until SetProgress decides to show it.
            progressView.Active = false;
        }
        public void Set(AchievementTileContainer dataContainer, UnitSystem unitSystem) {
            var achievement = dataContainer.Data;
            
            if (achievement == null) return;
            
            // Tapping the tile leads to the detail screen for this achievement's id.
            SetDetailPageAddress(new AchievementDetailScreenAddress(achievement.Id));
            
            SetTitle(achievement.Title);

            var unlocked = achievement.IsUnlocked;
            
            // Locked achievements get a muted title.
            titleLabel.Color = unlocked ? Colors.White : Colors.Design3.Text.Muted;
            
            outdoorTag.Hidden = !achievement.IsOutdoor;
            // The done tag needs both completed and unlocked. A completed but locked achievement
            // shows only the lock tag.
            doneTag.Hidden = !(achievement.IsCompleted && unlocked);

            lockedTag.Hidden = unlocked;

            // The base background is cleared and the blurred placeholder put in before the badge
            // URL is assigned. The background therefore shows the badge image, blurred, once it
            // loads.
            SetBackgroundImage(null);
            backgroundImage.Texture = DefaultBackground;
            backgroundImage.Url = achievement.BadgeUrl;

            // The URL is cleared first, then the placeholder set, then the new URL. A tile reused
            // for another achievement therefore starts from the placeholder rather than the
            // previous badge.
            badgeImage.Url = null;
            badgeImage.Texture = DefaultBadge;
            badgeImage.Url = achievement.BadgeUrl;

            
            rewardImage.Url = null;
            rewardImage.Texture = DefaultReward;
            if (!string.IsNullOrEmpty(achievement.RewardUrl)) {
                rewardImage.Url = achievement.RewardUrl;
            }
            // Without a reward URL the image is inactive, and both LayoutRewardImage and the badge
            // placement respect that.
            rewardImage.Active = !string.IsNullOrEmpty(achievement.RewardUrl);

            // Once the badge loads, layout is requested again.
            badgeImage.Loaded = () => {
                NeedsLayoutChildren = true;
            };
            
            AchievementTileFormatter tileFormatter = new AchievementTileFormatter(achievement);
            // Attributes are cleared first so repeated Set calls on one tile do not stack coin and
            // point entries.
            ClearAttributes();
            AddAttribute(tileFormatter.Coins, true, IconPosition.Top);
            AddAttribute(tileFormatter.AchievementPoints, true, IconPosition.Top);
            
            SetProgress(achievement, unitSystem);
            
            NeedsLayoutChildren = true;
        }

        private void SetProgress(AchievementTileViewModel achievement, UnitSystem unitSystem) {
            // Completed or locked achievements get no progress bar.
            if (achievement.IsCompleted || !achievement.IsUnlocked) {
                progressView.Active = false;
                return;
            }
            
            progressView.Active = true;

            var progressStrings = achievement.Type.GetAchievementProgressStrings(achievement.CurrentGoalsValuesSum, achievement.TotalGoalsValuesSum, unitSystem);

            // The fraction is current over target goal sums, capped at 1. For example, 15 of 10
            // gives 1.5, shown as 1.
            var progressPercent = Math.Min(achievement.CurrentGoalsValuesSum / achievement.TotalGoalsValuesSum, 1d);

            // The tuple supplies current value, target value and unit, in that order, for the
            // label text.
            progressView.Set((float)progressPercent, progressStrings.Item1,progressStrings.Item2,progressStrings.Item3);
            
        }

        private void LayoutProgressView() {
            // The side inset is 48, 24 or 16 by tile size, and the bottom gap is 40, 24 or 16. For
            // example, a medium tile 400 wide gets a 352-wide bar at left 24.
            float inset = LargeTile ? 48 : MediumTile ? 24 : 16;
            
            progressView.TrimHeight();
            progressView.Width = Width - (2 * inset);
            progressView.Left = inset;
            progressView.Bottom = Height - (LargeTile ? 40 : MediumTile ? 24 : 16);
        }

        private void LayoutBadgeImage() {
            badgeImage.Size = new Vector2(BadgeSize, BadgeSize);

            // When a reward is shown it sits at the top left, and the badge moves to the right
            // with a matching inset: 54 on medium tiles, 36 otherwise. Without a reward the badge
            // sits 64 or 48 from the top and takes the tile's CenterX.
            if (rewardImage.Active) {
                badgeImage.Right = Width - (MediumTile ? 54: 36);
                badgeImage.Top = MediumTile ? 76 : 56;
            } else {
                badgeImage.Top = MediumTile ? 64 :48;
                badgeImage.CenterX = CenterX;
            }
        }

        private void LayoutRewardImage() {
            if (!rewardImage.Active) {
                return;
            }
            
            rewardImage.Size = new Vector2(RewardSize,RewardSize);
            rewardImage.Top = MediumTile ? 20 :16 ;
            rewardImage.Left = MediumTile ? 54 : 36;
        }
        
        protected override void LayoutChildren() {
            base.LayoutChildren();
            // The reward image must be laid out before the badge, because the badge's placement
            // reads rewardImage.Active.
            LayoutRewardImage();
            LayoutBadgeImage();
            LayoutProgressView();
        }
    }
}
