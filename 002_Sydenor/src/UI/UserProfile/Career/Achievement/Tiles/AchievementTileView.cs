/*
 * Tile for one career achievement, showing a badge image, an optional reward preview, status tags,
 * coin and point attributes, and a progress bar. Set fills the tile from the container's
 * achievement and reward item. It uses Badge.Url for completed achievements and Badge.LockedUrl
 * otherwise, and shows progress only for unlocked, unfinished ones. Fallback textures come from
 * Resources and are reassigned on every Set. LayoutChildren places the reward image, the badge and
 * the progress bar, with sizes and margins stepping down from large to medium to small tiles.
 */
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.Achievements.Content.Container;
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Utils;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.UserProfile.Career.Achievement.Tiles.Widgets;
using PeldaRia.Backend.Utils.Units;
using PeldaRia.UI;
using PeldaRia.UI.Extensions;
using PeldaRia.Utils.Pool;
using PeldaRia.Utils.Units;
using System;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement.Tiles
{
    public class AchievementTileView : AdvancedTileView, ISettableTile<AchievementTileContainer>
    {
        public const string RewardPath = "Images/Design3/TrialChallenge/welcome-challenge-jersey";

        static Texture defaultBadgeTexture;

        static Texture DefaultBadge => Resources.Load<Texture2D>("Images/Design3/Tiles/image-achievement-placehoder");

        static Texture defaultRewardImage;

        /// <summary>
        /// Loaded on first use and cached in a static field, so all tiles share one texture.
        /// </summary>
        static Texture DefaultReward => defaultRewardImage ??= Resources.Load<Texture2D>(RewardPath);

        static Texture defaultBlurredBackgroundTexture;

        /// <summary>
        /// A blurred 100x100 copy of the placeholder badge with a blur value of 5, built once and
        /// shared by all tiles as the default background.
        /// </summary>
        static Texture DefaultBackground => defaultBlurredBackgroundTexture ??= TextureBlur.GetBlurredTexture(DefaultBadge, new Vector2Int(100, 100), 5f);

        /// <summary>
        /// Badge edge length by tile size: 220 for large, 180 for medium, 120 otherwise.
        /// </summary>
        float BadgeSize => LargeTile ? 220 : MediumTile ? 180 : 120;

        /// <summary>
        /// Reward edge length by tile size: 280 for large, 200 for medium, 120 otherwise.
        /// </summary>
        float RewardSize => LargeTile ? 280 : MediumTile ? 200 : 120;

        TileTagView outdoorTag;
        TileTagView doneTag;
        TileTagView lockedTag;

        UICachedRawImageView badgeImage;
        UICachedRawImageView rewardImage;

        AchievementProgressView progressView;

        public new AchievementTileContainer Data
        {
            get => base.Data as AchievementTileContainer; set => base.Data = value;
        }

        protected override void Initialize()
        {
            base.Initialize();

            outdoorTag = AddTag(null, I18n.Get("OutdoorTag").ToUpper(), Colors.Design3.Background.Canvas, Colors.Design3.Text.Default);
            doneTag = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("DoneTag").ToUpper(), Colors.Design3.NonContextual.JonquilYellow.Default, Colors.Design3.Text.OnColor, Colors.Design3.Text.OnColor);
            doneTag.Hidden = true; // Show if is unlocked
            lockedTag = AddTag("Images/Design3/Tiles/icon-lock", I18n.Get("LockedTag").ToUpper(), Colors.Design3.Background.Canvas, Colors.Design3.Text.Muted, Colors.Design3.Text.Muted);
            lockedTag.Hidden = true; // Show if is locked

            rewardImage = UIRect.Create<UICachedRawImageView>(transform, "rewardImage");
            // The reward image is drawn at 40% opacity and is created before the badge image.
            rewardImage.Texture = DefaultReward;
            rewardImage.Alpha = 0.4f;

            badgeImage = UIRect.Create<UICachedRawImageView>(transform, "badgeImage");
            badgeImage.Texture = DefaultBadge;

            backgroundImage.Texture = DefaultBackground;
            backgroundImage.Blurred = true;

            progressView = UIRect.Create<AchievementProgressView>(transform, "progressView");
            // The progress bar starts inactive; SetProgress enables it only for unlocked,
            // unfinished achievements.
            progressView.Active = false;
        }

        public void Set(AchievementTileContainer dataContainer, UnitSystem unitSystem)
        {
            var achievement = dataContainer.Data.Data;
            var rewardItem = dataContainer.Data.RewardItem;

            // Without achievement data, Set returns before touching any view and leaves the
            // previous contents.
            if (achievement == null)
            {
                return;
            }

            var isUnlocked = dataContainer.Data.IsUnlocked;

            // Tapping the tile leads to this achievement's detail screen.
            SetDetailPageAddress(new AchievementDetailScreenAddress(achievement.Id));

            SetTitle(achievement.Title);
            titleLabel.Color = isUnlocked ? Colors.White : Colors.Design3.Text.Muted;
            outdoorTag.Hidden = !achievement.IsOutdoor;
            // The done tag needs both completed and unlocked, while the lock tag shows for any
            // locked achievement. A completed but locked achievement therefore shows only the lock
            // tag.
            doneTag.Hidden = !achievement.IsCompleted() || !isUnlocked;
            lockedTag.Hidden = isUnlocked;

            // The base background is cleared and the blurred default restored before the new URL
            // is assigned, so a tile reused with new data does not keep the previous image.
            SetBackgroundImage(null);
            backgroundImage.Texture = DefaultBackground;
            backgroundImage.Url = achievement.IsCompleted() ? achievement.Badge.Url : achievement.Badge.LockedUrl;

            // Url is cleared before the texture is reset and then assigned again; the reward image
            // below follows the same pattern.
            badgeImage.Url = null;
            badgeImage.Texture = DefaultBadge;
            badgeImage.Url = achievement.IsCompleted() ? achievement.Badge.Url : achievement.Badge.LockedUrl;

            rewardImage.Url = null;
            rewardImage.Texture = DefaultReward;
            // With a reward item but no preview URL, the reward image stays active and shows the
            // default reward texture.
            if (rewardItem != null && !string.IsNullOrEmpty(rewardItem.PreviewImageUrl))
            {
                rewardImage.Url = rewardItem.PreviewImageUrl;
            }
            rewardImage.Active = rewardItem != null;

            // Layout is requested again once the badge image finishes loading.
            badgeImage.Loaded = () =>
            {
                NeedsLayoutChildren = true;
            };

            
            var formatter = new AchievementFormatter(achievement);

            // Attributes are cleared first so that repeated Set calls start from an empty list
            // before adding coins and points.
            ClearAttributes();
            AddAttribute(formatter.Coins);
            AddAttribute(formatter.AchievementPoints);

            SetProgress(achievement, isUnlocked, unitSystem);
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Hides the bar for completed or locked achievements. Otherwise it passes GetProgress as a
        /// float, together with the formatted current value, target value and unit.
        /// </summary>
        private void SetProgress(CareerAchievementData achievement, bool isUnlocked, UnitSystem unitSystem)
        {
            if (achievement.IsCompleted() || !isUnlocked)
            {
                progressView.Active = false;
                return;
            }

            progressView.Active = true;
            var strings = achievement.GetAchievementProgressStrings(unitSystem);
            progressView.Set((float)achievement.GetProgress(), strings.currentValue, strings.targetValue, strings.unit);
        }

        void LayoutProgressView()
        {
            // Side padding is 48, 24 or 16 by tile size; for example, a large tile 400 wide gets a
            // bar 400 - 96 = 304 wide.
            var padding = LargeTile ? 48f : MediumTile ? 24f : 16f;

            progressView.TrimHeight();
            progressView.Width = Width - 2 * padding;
            progressView.Left = padding;
            progressView.Bottom = Height - (LargeTile ? 40f : MediumTile ? 24f : 16f);
        }

        void LayoutBadgeImage()
        {
            badgeImage.Size = new Vector2(BadgeSize, BadgeSize);

            // The offsets check only MediumTile, so large tiles use the same values as small ones.
            // With a reward shown, the badge goes right and lower; without one it is centered
            // horizontally.
            if (rewardImage.Active)
            {
                badgeImage.Right = Width - (MediumTile ? 54 : 36);
                badgeImage.Top = MediumTile ? 76 : 56;
            }
            else
            {
                badgeImage.Top = MediumTile ? 64 : 48;
                badgeImage.CenterX = Width / 2f;
            }
        }

        void LayoutRewardImage()
        {
            if (!rewardImage.Active)
            {
                return;
            }

            rewardImage.Size = new Vector2(RewardSize, RewardSize);
            rewardImage.Top = MediumTile ? 20 : 16;
            rewardImage.Left = MediumTile ? 54 : 36;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutRewardImage();
            LayoutBadgeImage();
            LayoutProgressView();

        }
    }
}
