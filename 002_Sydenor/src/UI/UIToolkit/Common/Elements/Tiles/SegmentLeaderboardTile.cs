/*
 * Shows a route segment's leaderboard on a fixed-size tile: an icon for the segment type, its
 * name, an optional climb category, and two columns of result rows cloned from a template. The
 * first column holds up to the top three overall entries. The second holds a window of up to three
 * friends entries around the current user, or overall places four to six when there are no
 * friends. Clicking starts the view model's app action asynchronously.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.RouteSegments;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.UI.RouteSegments;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class SegmentLeaderboardTile : Tile
    {
        /// <summary>
        /// The width matches the Large tile size (840); the height is specific to this tile.
        /// </summary>
        public static Vector2 TileSize => new Vector2(840f, 364f);

        private readonly VisualElement icon;
        private readonly Label titleLabel;
        private readonly Label climbCategory;
        private readonly VisualElement firstColumn;
        private readonly VisualElement secondColumn;
        private readonly VisualTreeAsset resultEntryTemplate;
        private readonly Label leaderboardTitle;
        private readonly Label friendsLeaderboardTitle;

        public SegmentLeaderboardTile(RouteSegmentLeaderboardTileViewModel data = null) : this(
            UitkTileAssets.GetSegmentLeaderboardTile().CloneTree(), data)
        {
        }

        public SegmentLeaderboardTile(VisualElement root, RouteSegmentLeaderboardTileViewModel data = null) : base(root)
        {
            icon = root.AssertQ("MainIcon");
            titleLabel = root.AssertQ<Label>("TitleLabel");
            climbCategory = root.AssertQ<Label>("ClimbCategory");
            // The ResultEntry element's template is kept so each result row can be cloned from it.
            resultEntryTemplate = root.AssertQ("ResultEntry").GetTemplate();
            leaderboardTitle = root.AssertQ<Label>("LeaderboardTitle");
            friendsLeaderboardTitle = root.AssertQ<Label>("FriendsLeaderboardTitle");
            firstColumn = root.AssertQ("FirstColumnResultsBox");
            secondColumn = root.AssertQ("SecondColumnResultsBox");

            if (data != null) Set(data);
        }

        private void Set(RouteSegmentLeaderboardTileViewModel data)
        {
            // The click starts the view model's action without awaiting it.
            ClickAction = () => { data.AppAction.Process().AsyncCall(); };
            icon.style.backgroundImage =
                Background.FromSprite(
                    Resources.Load<Sprite>(RouteSegmentResources.GetIconPath(data.Type)));
            titleLabel.text = data.Name;
            this.leaderboardTitle.text = data.LeaderboardTitle;
            climbCategory.SetTextOrHide(data.ClimbCategory);
            // Both columns are emptied before entries are added.
            firstColumn.Clear();
            AddEntriesToColumn(firstColumn, data.Leaderboard, 0, 3, false);
            secondColumn.Clear();

            // The friends title is visible only when there is at least one friend entry.
            var hasAnyFriends = !data.FriendsLeaderboard.IsNullOrEmpty();
            this.friendsLeaderboardTitle.SetVisible(hasAnyFriends);
            if (hasAnyFriends)
            {
                var currentUserEntryIndex =
                    data.FriendsLeaderboard.FindIndex(e => e.Type == RouteSegmentEffortType.OwnedByUser);
                // If the user is missing or first, the first three friends are shown.
                if (currentUserEntryIndex == -1 || currentUserEntryIndex == 0)
                {
                    AddEntriesToColumn(secondColumn, data.FriendsLeaderboard, 0, 3, true);
                }
                else if (currentUserEntryIndex == (data.FriendsLeaderboard.Count - 1))
                {
                    AddEntriesToColumn(secondColumn, data.FriendsLeaderboard, Math.Max(0, currentUserEntryIndex - 2),
                        currentUserEntryIndex + 1, true);
                }
                else
                {
                    // If the user is in the middle, one entry is shown on each side, e.g. index 2
                    // gives entries 1 to 3, ranked 2 to 4.
                    AddEntriesToColumn(secondColumn, data.FriendsLeaderboard, currentUserEntryIndex - 1,
                        currentUserEntryIndex + 2, true);
                }

                this.friendsLeaderboardTitle.text = data.FriendsLeaderboardTitle;
            }
            else
            {
                // With no friends, the column continues the overall list with places four to six.
                AddEntriesToColumn(secondColumn, data.Leaderboard, 3, 6, false);
            }

            Root.DeactivateChildrenPicking();
        }

        private void AddEntriesToColumn(VisualElement column, List<RouteSegmentLeaderboardEntry> entries, int start,
            int end, bool isFriendLeaderboard)
        {
            // The end is exclusive and clamped to the list size. Each shown rank is i + 1, the
            // position in the full list, so a window starting at index 1 shows ranks 2, 3 and 4.
            var count = Mathf.Min(entries.Count, end);
            for (int i = start; i < count; i++)
            {
                var entryInstance = new SegmentLeaderboardResultEntry(resultEntryTemplate.CloneTree());
                entryInstance.Set(entries[i], i + 1, isFriendLeaderboard);
                column.Add(entryInstance.Root);
            }
        }
    }
}
