/*
 * Shows a challenge reward as a large tile. The constructor resolves the avatar manager through
 * IoC and looks up the labels and images. SetAsync then fills them, asks the avatar manager
 * whether the user owns the reward item, and picks a locked or owned tag and description from the
 * answer. Clicking opens the avatar preview screen with the reward's part id.
 */
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UserProfile.AvatarSetup;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles {
    using System;
    using System.Collections.Generic;
    using Caliburn.Micro;
    using UnityEngine.UIElements;

    public class RewardTile : Tile {
        private readonly Label titleLabel;
        private readonly Label descriptionLabel;
        private readonly RemoteImage reward;
        private readonly RemoteImage rewardBackground;
        
        private readonly IUserAvatarManager userAvatarManager;

        public RewardTile(RewardTileViewModel data) : this(UitkTileAssets.GetRewardTile(TileSizeType.Large).CloneTree(), data) { }
        
        public RewardTile(VisualElement root, RewardTileViewModel data) : base(root) {
            userAvatarManager = IoC.Get<IUserAvatarManager>();
            
            titleLabel = root.AssertQ<Label>("TitleLabel");
            descriptionLabel = root.AssertQ<Label>("DescriptionLabel");
            reward = root.AssertQ<RemoteImage>("RewardImage");
            rewardBackground = root.AssertQ<RemoteImage>("RewardBackground");
            
            if (data != null) {
                // SetAsync is async void, so the constructor returns before the ownership lookup
                // finishes. The tag, description and click action are only set after it finishes.
                SetAsync(data);
            }
        }

        private async void SetAsync(RewardTileViewModel data) {
            titleLabel.text = data.Title.ToUpper();
            reward.Url = data.ImageUrl;
            // The same URL feeds both the reward image and its background.
            rewardBackground.Url = data.ImageUrl;

            bool userOwnsItem = false;

            // A failed lookup is only logged. Ownership then stays false, so a locked reward still
            // shows as locked.
            try {
                var item = await userAvatarManager.GetAvatarPartItemById(data.Id);
                userOwnsItem = item?.Owned ?? false;
            }
            catch (Exception e) {
                Log.Warn(e, "Error getting avatar part item by id {Id}", data.Id);
            }

            // The reward shows as locked only when it is marked locked and the user does not own
            // it. An owned item, or one not marked locked, gets the owned tag.
            if (data.IsLocked && !userOwnsItem) {
                AddTag(I18n.Get("LockedTag"), iconPath: "Images/Design3/RouteDetail/icon-lock");
                descriptionLabel.text = I18n.Get("RewardDescription");
            }
            else  {
                AddTag(I18n.General.Get("owned"));
                descriptionLabel.text = I18n.Get("RewardUnlockedDescription");
            }

            ClickAction = () => {
                var screen = (AvatarPreviewScreen)Screens.Push(new AvatarPreviewScreenAddress());
                screen.Controller.LoadWithPreviewPartIds(new List<string>() { data.Id });
            };
            
            Root.DeactivateChildrenPicking(false);
        }
    }
}
