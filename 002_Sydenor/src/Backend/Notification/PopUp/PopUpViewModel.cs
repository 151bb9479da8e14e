/*
 * Holds what one pop-up shows: texts, images, rewards and up to two buttons. It has two
 * construction paths. Server notifications use the first and are completed later through
 * SetRewards and the button setters. Locally built completion pop-ups use the second, which fixes
 * the type to EntityCompleted and sorts each icon into either a URL or a local path.
 * HasValidReward and ShouldUseCompletionScreen tell the view how to present the pop-up.
 */
using System.Collections.Generic;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Notification.Model;
using PeldaRia.Utils;

namespace Sydenor.Backend.Notification.PopUp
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
        /// Starts as an empty list, so a model that never receives rewards reports no parts.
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
            Type = NotificationType.EntityCompleted;

            // Only an absolute URI counts as a URL. A relative path such as the bundled jersey
            // image goes to PartIconPath. A null input fails TryCreate, so PartIconPath ends up
            // null too, leaving both fields null.
            if (System.Uri.TryCreate(partIconUrlOrPath, System.UriKind.Absolute, out var uri))
            {
                PartIconUrl = uri.ToString();
                PartIconPath = null;
            }
            else
            {
                PartIconUrl = null;
                PartIconPath = partIconUrlOrPath;
            }

            // Same split for the badge: an absolute URI becomes ImageUrl, anything else becomes
            // BadgeIconPath, and the other field is cleared.
            if (System.Uri.TryCreate(badgeIconIconUrlOrPath, System.UriKind.Absolute, out var badgeIconUri))
            {
                ImageUrl = badgeIconUri.ToString();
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

        /// <summary>
        /// True if any reward exists: positive coins or experience, either part icon, or a
        /// non-empty Parts list. For example, coins 0, experience null and an empty list give
        /// false. A list holding only null entries still counts.
        /// </summary>
        public bool HasValidReward()
        {
            return (Coins.HasValue && Coins > 0)
                   || (Experience.HasValue && Experience > 0)
                   || (PartIconUrl != null)
                   || (PartIconPath != null)
                   || (Parts.IsNullOrEmpty() == false);
        }

        /// <summary>
        /// Depends only on the type, so every pop-up from the second constructor returns true.
        /// </summary>
        public bool ShouldUseCompletionScreen()
        {
            return Type == NotificationType.EntityCompleted;
        }
    }
}
