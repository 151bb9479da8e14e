/*
 * Builds the header of one achievement's detail page from an AchievementHeaderViewModel. It shows
 * the title, description, coin and point attributes, status tags, a progress bar, and a badge with
 * an optional faded reward image. Initialize creates the images once, Populate fills everything on
 * each data change, and LayoutChildren places the images to the right of the main text box. Image
 * loads and data changes both set NeedsLayoutChildren, so layout runs again once an image's real
 * size is known.
 */
using Sydenor.Backend.Achievement;
using Sydenor.Backend.Achievement.Model;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Translation;
using Sydenor.UI.Achievement.Content.ControlComponents;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using PeldaRia.UI;
using System;
using Resources = UnityEngine.Resources;
using Texture = UnityEngine.Texture;
using UnityEngine;

namespace Sydenor.UI.Achievement.Content
{
    public class AchievementDetailHeaderView : ProgressDetailHeaderView<DetailPageHeaderContainer<AchievementHeaderViewModel>>
    {
        private const float BadgeSize = 320f;
        private const float BadgeBoxSpacing = 48f;
        
        /// <summary>
        /// Loaded from Resources on first access and cached in defaultBadgeTexture, so repeated
        /// resets reuse one texture.
        /// </summary>
        protected Texture DefaultBadge => defaultBadgeTexture ??= Resources.Load<Texture2D>("Images/Design3/Tiles/image-achievement-placehoder");
       
        protected UICachedRawImageView badge;
        protected UICachedRawImageView reward;
        
        private Texture defaultBadgeTexture;
        private AchievementDetailHeaderControlComponent controlComponent;

        protected override void Initialize()
        {
            base.Initialize();

            controlComponent = AddComponent<AchievementDetailHeaderControlComponent>();

            // The reward is created before the badge, so as an earlier sibling it draws beneath
            // it. It stays hidden until Populate finds a reward URL.
            reward = UIRect.Create<UICachedRawImageView>(transform,"reward");
            reward.Alpha = 0.4f;
            reward.Hidden = true;
            reward.LoadRawImage = true;
            // Relayout once the reward image arrives, because SetWidthPreserveAspect depends on
            // its real aspect.
            reward.Loaded = () => NeedsLayoutChildren = true;

            badge = UIRect.Create<UICachedRawImageView>(transform,"badge");
            badge.Size = new Vector2(BadgeSize, BadgeSize);
            badge.Texture = DefaultBadge;
            
            titleLabel.EnableAutoSizing = true;
            titleLabel.FontSizeMin = 72;
            titleLabel.FontSizeMax = 96;
            
            // Making the main text box the last sibling draws it above both images.
            MainBox.SetAsLastSibling();
        }

        protected override void Populate()
        {
            AchievementHeaderViewModel achievement = ContentContainer.Data;
            bool achieved = achievement != null && achievement.IsUnlocked;
            // From here on, achieved equals IsUnlocked.
            if (achievement == null)
                return;

            SetTitle(achievement.Title);
            SetSubtitle(achievement.Description);

            AchievementHeaderFormatter formatter = new AchievementHeaderFormatter(achievement);
            ClearAttributes();
            AddAttribute(formatter.Coins);
            AddAttribute(formatter.AchievementPoints);

            ClearTags();
            if (achievement.IsOutdoor)
            {
                AddTag(null, I18n.Get("OutdoorTag").ToUpper(), Common.Consts.Colors.Design3.Background.Canvas, Common.Consts.Colors.Design3.Text.Default);
            }

            // At most one status tag is added: done when completed and unlocked, lock when not
            // unlocked. An unlocked but uncompleted achievement gets neither.
            if (achievement.IsCompleted && achievement.IsUnlocked)
            {
                AddDoneTag();
            }
            else if (!achieved)
            {
                AddTag("Images/Design3/RouteDetail/icon-lock", I18n.Get("NotUnlockedYetTag"), Common.Consts.Colors.Design3.Background.Canvas);
            }

            reward.Hidden = string.IsNullOrEmpty(achievement.RewardUrl);
            if (!string.IsNullOrEmpty(achievement.RewardUrl))
            {
                reward.Url = achievement.RewardUrl;
            }
            
            // Resetting to the placeholder texture before assigning BadgeUrl starts each
            // population from the default image rather than the previous achievement's badge.
            badge.Url = null;
            badge.Texture = DefaultBadge;
            badge.Url = achievement.BadgeUrl;
            badge.Loaded = () => NeedsLayoutChildren = true;
            
            SetProgress(achievement);

            NeedsLayoutChildren = true;
        }

        private void SetProgress(AchievementHeaderViewModel achievement)
        {
            // With current 30 of total 40, progress is 0.75 and the icon stays inactive. With 50
            // of 40, progress caps at 1, the icon turns on, and SetProgress gets (40, 40), because
            // current is also capped before the int truncation.
            double progress = Math.Min(achievement.CurrentGoalsValuesSum / achievement.TotalGoalsValuesSum, 1);
            var progressValues = CareerAchievementDataExtension.GetAchievementProgressStrings(
                achievement.Type,
                achievement.CurrentGoalsValuesSum,
                achievement.TotalGoalsValuesSum,
                controlComponent.UnitSystem);
            ProgressView.Icon.Active = progress >= 1;
            ProgressView.SetProgress((int )achievement.TotalGoalsValuesSum, (int)Math.Min(achievement.CurrentGoalsValuesSum, achievement.TotalGoalsValuesSum));
            ProgressView.SetLabels(progressValues.Item2, progressValues.Item1, progressValues.Item3);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // With a reward, both images share the width min(320, halfWidth − 160). At Width 1200
            // that is min(320, 400) = 320; at Width 800 it is min(320, 200) = 200.
            float halfWidth = Width * 0.5f - 40f;
            if (!reward.Hidden)
            {
                reward.SetWidthPreserveAspect(Mathf.Min(BadgeSize, halfWidth - 160f));
                badge.SetWidthPreserveAspect(Mathf.Min(BadgeSize, halfWidth - 160f));
                
                // The two images are pushed a sixth of the badge size apart in opposite directions
                // from one shared center. For a 320 badge that is about 53 on each axis, so they
                // overlap diagonally.
                Vector2 offset = badge.Size / 6;
                
                badge.CenterY = MainBoxBottomRightCorner.y * 0.5f;
                
                // The badge is centered horizontally in the space between the main box's right
                // edge plus 48 and HorizontalSpace. Vertically it sits at half the main box's
                // bottom-right y.
                float freeSpace = HorizontalSpace - MainBoxBottomRightCorner.x - BadgeBoxSpacing;
                badge.CenterX = MainBoxBottomRightCorner.x + BadgeBoxSpacing + freeSpace / 2;

                reward.Center = badge.Center;
                badge.Center += offset;
                reward.Center -= offset;
                
                return;
            }
            
            // Without a reward, the badge alone gets the looser limit min(320, halfWidth − 80) and
            // is centered the same way.
            badge.SetWidthPreserveAspect(Mathf.Min(BadgeSize, halfWidth - 80f));
            
            badge.CenterY = MainBoxBottomRightCorner.y * 0.5f;
            
            float freeSpaceW = HorizontalSpace - MainBoxBottomRightCorner.x - BadgeBoxSpacing;
            badge.CenterX = MainBoxBottomRightCorner.x + BadgeBoxSpacing + freeSpaceW / 2;
        }
    }
}
