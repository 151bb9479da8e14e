/*
 * Shows one achievement reward, either an avatar item or an avatar preset, as a tile with that
 * reward's title and image. Set picks the data from the item when there is one and otherwise from
 * the preset. It then switches between two states. Unlocked shows an equip button that opens the
 * garage through a deep link. Locked shows a lock tag and a muted description subtitle instead.
 * The button and the subtitle share the same bottom line, 48 above the tile's bottom, and each
 * state shows only one of them.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Achievement.Content.Container;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Achievement.Tiles {
    public class AchievementRewardTileView : AdvancedTileView, ISettableTile<AchievementRewardTileContainer> {
        

        private TileTagView          lockedTag;
        private SimpleButton         equipButton;
        
        public new AchievementRewardTileContainer Data {
            get => base.Data as AchievementRewardTileContainer;
            set => base.Data = value;
        }

        protected override void Initialize() {
            base.Initialize();
            
            
            lockedTag = AddTag(
                "Images/Design3/Tiles/icon-lock",
                I18n.Get("LockedTag").ToUpper(),
                Colors.Design3.Background.Canvas,
                Colors.Design3.Text.Muted,
                Colors.Design3.Text.Muted);
            lockedTag.Hidden = true;

            // The lambda looks up OnButtonClick at click time rather than capturing it here, so
            // the handler that Set assigns later is the one that runs.
            equipButton = ButtonFactory.Design3.Create(transform, "equipButton", ButtonStyles.Secondary.Large, I18n.Get("AchievementRewardEquipButton"), onClick: () => { OnButtonClick?.Invoke(); } );
        }

        public void Set(AchievementRewardTileContainer dataContainer, UnitSystem unitSystem) {
            var itemReward = dataContainer.Data.ItemReward;
            var presetReward = dataContainer.Data.PresetReward;
            // With neither reward present, Set returns at once and the tile keeps whatever it
            // showed before.
            if (itemReward == null && presetReward == null) return;
            var unlocked = dataContainer.Data.RewardUnlocked;
            
            var rewardData = GetRewardData(itemReward, presetReward);
            var title = rewardData.Item1;
            var rewardImageUrl = rewardData.Item2;
            
            SetTitle(title);
            SetBackgroundImage(rewardImageUrl);

            if (unlocked) {
                lockedTag.Hidden = true;

                // The null check covers a tile whose subtitle has never been set. The locked
                // branch calls SetSubtitle just before styling the label.
                if (subtitleLabel != null) subtitleLabel.Hidden = true;
                equipButton.Hidden = false;
                // Each Set replaces the handler, so only the latest one runs. It resolves
                // DeepLinkProcessor from the IoC container when clicked.
                OnButtonClick = () => {
                    IoC.Get<DeepLinkProcessor>().ProcessDeepLink(new Uri("com.sydenor://show-garage"));
                };

            } else {
                lockedTag.Hidden = false;

                equipButton.Hidden = true;
                
                SetSubtitle(I18n.Get("AchievementRewardDescription"));
                LabelFactory.Design3.Style(
                    subtitleLabel,
                    LabelStyles.Text20Bold,
                    Colors.Design3.Text.Muted);

                subtitleLabel.Hidden = false;
            }
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The item reward wins when both are present and supplies its preview image; a preset
        /// supplies its icon URL. The empty pair is not reached from Set, which returns earlier
        /// when both are null.
        /// </summary>
        private static (string, string) GetRewardData(Backend.Avatar.Model.PartDetailData itemReward, Backend.Avatar.Model.AvatarPresetData presetReward) {
            if (itemReward != null) {
                return (itemReward.Title, itemReward.PreviewImageUrl);
            }

            if (presetReward != null) {
                return (presetReward.Title, presetReward.IconUrl);
            }

            return (string.Empty, string.Empty);
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The button is placed 48 from the left and 48 above the bottom. In the locked state
            // the subtitle takes that same bottom line.
            equipButton.Left = 48f;
            equipButton.Bottom = Height - 48f;
        }
        
        /// <summary>
        /// This replaces the base subtitle placement. The label is trimmed to its text,
        /// left-aligned with the title, and its bottom set to Height − 48, e.g. 352 on a 400-high
        /// tile.
        /// </summary>
        protected override void LayoutSubtitleLabel() {
            if (subtitleLabel == null) return;


            subtitleLabel.TrimSize();
            subtitleLabel.Left = titleLabel.Left;
            subtitleLabel.Bottom = Height - 48f;
        }
    }
}
