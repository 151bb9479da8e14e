/*
 * Tile for one achievement reward, which is either an avatar item or an avatar preset, showing its
 * title and background image. Set takes both from GetRewardData and then switches between two
 * states. Unlocked shows an equip button that opens the garage through a deep link. Locked shows a
 * lock tag and a muted description subtitle. The equip button calls OnButtonClick at click time,
 * so the action Set assigns is the one that runs. Layout pins the button and the subtitle 48 units
 * above the bottom edge.
 */
using Caliburn.Micro;
using Sydenor.Backend.Api.Extensions.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Career.Achievements.Content.Container;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using PeldaRia.Utils.Units;
using System;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement.Tiles
{
    public class AchievementRewardTileView : AdvancedTileView, ISettableTile<AchievementRewardTileContainer>
    {
        private TileTagView lockedTag;
        private SimpleButton equipButton;
        
        public new AchievementRewardTileContainer Data
        {
            get => base.Data as AchievementRewardTileContainer; set => base.Data = value;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The lock tag starts hidden; Set reveals it only for locked rewards.
            lockedTag = AddTag("Images/Design3/Tiles/icon-lock", I18n.Get("LockedTag").ToUpper(), Colors.Design3.Background.Canvas, Colors.Design3.Text.Muted, Colors.Design3.Text.Muted);
            lockedTag.Hidden = true;

            // The lambda reads OnButtonClick when clicked rather than capturing it now, so the
            // handler assigned later in Set is used.
            equipButton = ButtonFactory.Design3.Create(transform, "equipButton", ButtonStyles.Secondary.Large, I18n.Get("AchievementRewardEquipButton"), onClick: () => OnButtonClick?.Invoke());
        }
        
        public void Set(AchievementRewardTileContainer dataContainer, UnitSystem unitSystem)
        {
            var itemReward = dataContainer.Data.ItemReward;
            var presetReward = dataContainer.Data.PresetReward;
            // With neither reward present, Set returns early and leaves the tile showing whatever
            // earlier data set.
            if (itemReward == null && presetReward == null)
            {
                return;
            }

            var isUnlocked = dataContainer.Data.RewardUnlocked;
            var (title, backgroundUrl) = GetRewardData(itemReward, presetReward);

            this.SetTitle(title);
            this.SetBackgroundImage(backgroundUrl);

            if (isUnlocked)
            {
                lockedTag.Hidden = true;
                
                // subtitleLabel can be null here, so it is checked; the locked branch uses it
                // directly right after SetSubtitle.
                if (subtitleLabel != null)
                {
                    subtitleLabel.Hidden = true;
                }

                equipButton.Hidden = false;
                
                // The deep-link processor is resolved from the IoC container only when the button
                // is clicked.
                OnButtonClick = () =>
                {
                    IoC.Get<DeepLinkProcessor>().ProcessDeepLink(new Uri("com.sydenor://show-garage"));
                };
            }
            else
            {
                lockedTag.Hidden = false;

                equipButton.Hidden = true;
                this.SetSubtitle(I18n.Get("AchievementRewardDescription"));
                LabelFactory.Design3.Style(subtitleLabel, LabelStyles.Text20Bold, Colors.Design3.Text.Muted);
                subtitleLabel.Hidden = false;
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The item reward wins when both exist: it yields the item's title and preview image URL,
        /// otherwise the preset's title and icon URL, otherwise two empty strings.
        /// </summary>
        private static (string, string) GetRewardData(AvatarPartItem itemReward, AvatarPresetData presetReward)
        {
            if (itemReward != null)
            {
                return (itemReward.Title, itemReward.PreviewImageUrl);
            }

            if (presetReward != null)
            {
                return (presetReward.Title, presetReward.IconUrl);
            }

            return (string.Empty, string.Empty);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            equipButton.Left = 48;
            equipButton.Bottom = Height - 48;
        }

        /// <summary>
        /// Replaces the base subtitle placement: left-aligned with the title and 48 above the
        /// bottom, the same line the equip button uses, since Set shows only one of them.
        /// </summary>
        protected override void LayoutSubtitleLabel()
        {
            if (subtitleLabel == null)
            {
                return;
            }
            
            subtitleLabel.TrimSize();
            
            subtitleLabel.Left = titleLabel.Left;
            subtitleLabel.Bottom = Height - 48;
        }
    }
}
