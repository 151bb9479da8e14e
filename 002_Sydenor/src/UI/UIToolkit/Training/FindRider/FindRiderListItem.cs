/*
 * Binds one rider to a find-rider list item template: username, avatar, level badge and a button.
 * Pressing the button passes the rider's FirebaseUid to the follow callback supplied by the
 * caller. The item only reports the press; a null callback makes it do nothing.
 */
using System;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Career;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.FindRider
{
    public class FindRiderListItem : UitkTemplateScript
    {
        public IRouteRider Rider { get; }
        public Button Button { get; }
        
        private readonly RemoteImage profileImage;
        private readonly LevelBadge levelBadgeImage;
        private readonly Action<string> onFollowAction;
        
        public FindRiderListItem(VisualElement root, IRouteRider riderData, CareerLevelViewModel level, Action<string> newOnFollowAction) : base(root)
        {
            Rider = riderData;
            onFollowAction = newOnFollowAction;
            
            var username = root.AssertQ<Label>("UserName");
            profileImage = root.AssertQ<RemoteImage>("ProfileImage");
            levelBadgeImage = root.AssertQ<LevelBadge>("LevelBadge");
            Button = root.AssertQ<Button>("FindRiderListItem");
            
            SetProfileImage(Rider);
            SetLevelBadge(level);
            
            username.text = Rider.Username;

            Button.Clicked(FollowRider);
            // Blurring on pointer up removes the focus a pointer click gives the button, so it
            // does not keep focus afterwards.
            Button.RegisterCallback<PointerUpEvent>(_ => Button.Blur());
        }

        private void FollowRider()
        {
            onFollowAction?.Invoke(Rider.FirebaseUid);
        }
        
        private void SetProfileImage(IRouteRider riderToSet)
        {
            // A null or empty avatar URL leaves the image's current URL unchanged.
            if (!string.IsNullOrEmpty(riderToSet.AvatarUrl))
                profileImage.Url = riderToSet.AvatarUrl;
        }
        
        private void SetLevelBadge(CareerLevelViewModel badgeData)
        {
            // A null level hides the badge and skips SetLevel, so a rider without level data shows
            // no badge.
            levelBadgeImage.SetDisplay(badgeData != null);
            if (badgeData == null)
                return;
            levelBadgeImage.SetLevel(badgeData);
        }
    }
}
