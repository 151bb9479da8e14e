/*
 * Holds the content of one notification pop-up and the rewards it shows. The first constructor
 * serves server notifications, whose rewards and buttons are added afterwards through the setters.
 * The second builds a locally made entity-completed pop-up and sorts each image argument into a
 * URL or a resource path. HasValidReward and ShouldUseCompletionScreen tell the view how to
 * present the pop-up.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Notification.Model;
using PeldaRia.Utils;
using static Sydenor.Backend.Notification.Model.NotificationType;

namespace Sydenor.UI.Notification.PopUp
{
    public class PopUpViewModel
    {
        public int? Coins { get; private set; }
        public int? Experience { get; private set; }
        public string Title { get; }
        public string SubTitle { get; }
        public PopUpButtonViewModel PrimaryButton { get; private set; }
        public PopUpButtonViewModel SecondaryButton { get; private set; }
        public string NotificationId { get; }
        public string ImageUrl { get; }
        public string BadgeIconPath { get; }
        public string PartTitle { get; private set; }
        public string PartIconUrl { get; private set; }
        public string PartIconPath { get; }
        public string PartCategory { get; private set; }
        public NotificationType Type { get; }
        /// <summary>
        /// Starts as an empty list, and SetRewards assigns the caller's list in its place.
        /// </summary>
        public List<PartDetailData> Parts { get; private set; } = new List<PartDetailData>();

        public PopUpViewModel(string title, string subtitle, string imageUrl, string notificationId, NotificationType type)
        {
            Title = title;
            SubTitle = subtitle;
            ImageUrl = imageUrl;
            NotificationId = notificationId;
            Type = type;
        }

        public PopUpViewModel(string title, string subtitle, string badgeIconIconUrlOrPath, string partTitle, string partIconUrlOrPath, string partCategory)
        {
            Title = title;
            SubTitle = subtitle;
            PartTitle = partTitle;
            PartCategory = partCategory;
            Type = EntityCompleted;
            // A string that parses as an absolute URI goes to the URL property; anything else goes
            // to the path property, and the other property of the pair is left null. For example,
            // the relative string "Images/Design3/TrialChallenge/welcome-challenge-jersey" becomes
            // PartIconPath.
            if (Uri.TryCreate(partIconUrlOrPath, UriKind.Absolute, out var partIconUrl))
            {
                PartIconUrl = partIconUrl.ToString();
                PartIconPath = null;
            }
            else
            {
                PartIconUrl = null;
                PartIconPath = partIconUrlOrPath;
            }
            if (Uri.TryCreate(badgeIconIconUrlOrPath, UriKind.Absolute, out var iconUrl))
            {
                ImageUrl = iconUrl.ToString();
                BadgeIconPath = null;
            }
            else
            {
                BadgeIconPath = badgeIconIconUrlOrPath;
                ImageUrl = null;
            }
        }

        public void SetRewards(int? coins, int? experience, List<PartDetailData> parts)
        {
            Coins = coins;
            Experience = experience;
            Parts = parts;
        }

        public void SetPrimaryButton(PopUpButtonViewModel viewModel)
        {
            PrimaryButton = viewModel;
        }

        public void SetSecondaryButton(PopUpButtonViewModel viewModel)
        {
            SecondaryButton = viewModel;
        }

        public bool HasValidReward()
        {
            // Any positive coin or experience amount, a part icon, or a non-empty part list counts
            // as a reward. Coins of 0, no experience, no icon and an empty list give false.
            return (Coins.HasValue && Coins > 0) ||
                   (Experience.HasValue && Experience > 0) ||
                   PartIconUrl != null || PartIconPath != null || !Parts.IsNullOrEmpty();
        }

        public bool ShouldUseCompletionScreen()
        {
            // True for every pop-up built by the second constructor, which always sets this type.
            return Type == EntityCompleted;
        }
    }
}
