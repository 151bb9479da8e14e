/*
 * Builds the header of one achievement's detail page: title, description, coin and point
 * attributes, status tags, a progress view, a badge image and an optional reward preview.
 * Initialize creates the badge and reward image views once. Populate reads the container's data on
 * each refresh and resets the badge to the bundled placeholder before loading the completed or
 * locked badge URL. Image load callbacks and Populate raise NeedsLayoutChildren, so LayoutChildren
 * re-places the images to the right of the main box, overlapping badge and reward diagonally when
 * a reward is shown.
 */
using System;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.Achievements.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.UIElement;
using Sydenor.UI.UserProfile.Career.Achievement.Content.ControlComponents;
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.UI.Common;
using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.UserProfile.Career.Achievement.Content
{
    public class AchievementDetailHeaderView : ProgressDetailHeaderView<DetailPageHeaderContainer<AchievementViewModel>>
    {
        private const float BadgeSize = 320f;
        private const float BadgeBoxSpacing = 48;
        private const float MaxTitleHeight = 138f;

        protected UICachedRawImageView badge;
        protected UICachedRawImageView reward;
        private Texture defaultBadgeTexture;

        /// <summary>
        /// Loads the placeholder texture on first access and caches it in defaultBadgeTexture, so
        /// later reads reuse the same texture.
        /// </summary>
        protected Texture DefaultBadge => defaultBadgeTexture ??=
            Resources.Load<Texture2D>("Images/Design3/Tiles/image-achievement-placehoder");

        private AchievementDetailHeaderControlComponent controlComponent;

        protected override void Initialize()
        {
            base.Initialize();

            // Populate reads the unit system from this component and passes it to ProgressView.
            controlComponent = this.AddComponent<AchievementDetailHeaderControlComponent>();

            reward = UIRect.Create<UICachedRawImageView>(transform, "reward");
            reward.Alpha = 0.4f;
            reward.Hidden = true;
            reward.UseThumbor = false;
            // The loaded image can change the reward's aspect, so a relayout is requested once it
            // arrives.
            reward.Loaded = () => NeedsLayoutChildren = true;
            
            badge = UIRect.Create<UICachedRawImageView>(transform, "badge");
            badge.Size = new Vector2(BadgeSize, BadgeSize);
            badge.Texture = DefaultBadge;
            
            titleLabel.EnableAutoSizing = true;
            titleLabel.FontSizeMin = 72;
            titleLabel.FontSizeMax = 96;

            // Moving MainBox to the last sibling makes it draw above the badge and reward views
            // created earlier in this method.
            MainBox.SetAsLastSibling();
        }

        protected override void Populate()
        {
            var achievement = ContentContainer.Data.Data;
            var rewardItem = ContentContainer.Data.RewardItem;
            var isUnlocked = ContentContainer.Data.IsUnlocked;

            // With no achievement the header keeps whatever it showed before; nothing is cleared.
            if (achievement is null)
                return;

            SetTitle(achievement.Title);
            SetSubtitle(achievement.Description);

            var achievementFormatter = new AchievementFormatter(achievement);
            ClearAttributes();
            AddAttribute(achievementFormatter.Coins, overrideColor: true);
            AddAttribute(achievementFormatter.AchievementPoints, overrideColor: true);

            ClearTags();
            if (achievement.IsOutdoor)
            {
                AddTag(null, I18n.Get("OutdoorTag").ToUpper(), Design3.Background.Canvas, Design3.Text.Default, null);
            }

            // The done tag needs both completion and unlock. A locked achievement gets the lock
            // tag whether or not it is completed, and an unlocked, uncompleted one gets no status
            // tag.
            if (achievement.IsCompleted() && isUnlocked)
            {
                AddDoneTag();
            }
            else if (!isUnlocked)
            {
                AddTag("Images/Design3/RouteDetail/icon-lock", I18n.Get("NotUnlockedYetTag"), Design3.Background.Canvas);
            }

            // The reward view is hidden only when there is no reward item. If the item exists but
            // has no preview URL, the view stays visible and keeps its previous Url.
            reward.Hidden = rewardItem is null;

            if (rewardItem != null && rewardItem.PreviewImageUrl != null)
            {
                reward.Url = rewardItem.PreviewImageUrl;
            }

            // Clearing Url and restoring the placeholder first means the previous achievement's
            // badge is not shown while the new one loads.
            badge.Url = null;
            badge.Texture = DefaultBadge;
            badge.Url = achievement.IsCompleted() ? achievement.Badge.Url : achievement.Badge.LockedUrl;
            badge.Loaded = () => NeedsLayoutChildren = true;

            ProgressView.Set(achievement, controlComponent.UnitSystem);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Example: Width 1200 gives 560, so both images get min(320, 400) = 320 with a reward
            // and min(320, 480) = 320 without. Width 800 gives 360, which yields 200 with a reward
            // and 280 without.
            var halfOfWidth = Width * 0.5f - 40;
            
            if (!reward.Hidden)
            {
                reward.SetWidthPreserveAspect(Mathf.Min(BadgeSize, halfOfWidth - 160));
                badge.SetWidthPreserveAspect(Mathf.Min(BadgeSize, halfOfWidth - 160));
                
                // The badge moves by +offset and the reward by -offset from the shared centre,
                // along both axes. For a 320x320 badge that is about 53 units each way, so the two
                // images overlap diagonally.
                var halfOffset = badge.Size /6;
                badge.CenterY = MainBoxBottomRightCorner.y * 0.5f;

                // midSpace is the room between the main box's right edge plus spacing and
                // HorizontalSpace. The badge is centred horizontally in it.
                var midSpace = HorizontalSpace - MainBoxBottomRightCorner.x - BadgeBoxSpacing;
                badge.CenterX = MainBoxBottomRightCorner.x + BadgeBoxSpacing + midSpace / 2;

                reward.Center = badge.Center;
                badge.Center += halfOffset;
                reward.Center -= halfOffset;
                return;
            }
            badge.SetWidthPreserveAspect(Mathf.Min(BadgeSize, halfOfWidth - 80));
            badge.CenterY = MainBoxBottomRightCorner.y * 0.5f;

            var midSpaceToBadge = HorizontalSpace - MainBoxBottomRightCorner.x - BadgeBoxSpacing;
            badge.CenterX = MainBoxBottomRightCorner.x + BadgeBoxSpacing + midSpaceToBadge / 2;
        }
    }
}
