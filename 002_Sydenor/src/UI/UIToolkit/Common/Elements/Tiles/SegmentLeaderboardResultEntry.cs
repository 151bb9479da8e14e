/*
 * Fills one leaderboard row template. The constructor looks up four named children and fails at
 * once if one is missing; Set writes an entry's data into them and marks the row for friend
 * leaderboards.
 */
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    /// <summary>
    /// One row of a segment leaderboard: rank, avatar, name and time.
    /// </summary>
    public class SegmentLeaderboardResultEntry : UitkTemplateScript
    {
        private readonly Label position;
        private readonly RemoteImage avatar;
        private readonly Label userName;
        private readonly Label time;

        public SegmentLeaderboardResultEntry(VisualElement root) : base(root)
        {
            position = root.AssertQ<Label>("Position");
            avatar = root.AssertQ<RemoteImage>("Avatar");
            userName = root.AssertQ<Label>("Username");
            time = root.AssertQ<Label>("Time");
        }

        public void Set(RouteSegmentLeaderboardEntry entry, int rank, bool isFriendLeaderboard)
        {
            // The rank comes from the caller, not the entry, so the row shows whatever position
            // the list assigns.
            position.text = rank.ToString();
            avatar.Url = entry.ProfileImageUrl;
            userName.text = entry.UserName;
            // The time is formatted from seconds with TimeFormatter's Style16 format.
            time.text = TimeFormatter.Format(entry.TimeSeconds, TimeFormat.Style16);
            // The friend class is toggled on every call, so a reused row drops it when shown in a
            // non-friend list.
            Root.EnableInClassList("friend", isFriendLeaderboard);
        }
    }
}
