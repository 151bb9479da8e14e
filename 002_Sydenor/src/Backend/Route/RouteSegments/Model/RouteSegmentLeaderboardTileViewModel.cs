/*
 * Copies a segment leaderboard tile contract into a settable view model, converting each overall
 * and friends entry into a RouteSegmentLeaderboardEntry and setting analytics keyed by the segment
 * id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.Route;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Sys;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Route.RouteSegments.Model
{
    /// <summary>
    /// View model for RouteSegmentLeaderboardTile.
    /// </summary>
    public class RouteSegmentLeaderboardTileViewModel : BaseTileViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public RouteSegmentType Type { get; set; }
        public string ClimbCategory { get; set; }
        public RemoteAppAction AppAction { get; set; }
        public string LeaderboardTitle { get; set; }
        public List<RouteSegmentLeaderboardEntry> Leaderboard { get; set; }
        public string FriendsLeaderboardTitle { get; set; }
        public List<RouteSegmentLeaderboardEntry> FriendsLeaderboard { get; set; }

        /// <summary>
        /// Fixed at construction, while the other properties have public setters and can change
        /// later.
        /// </summary>
        public override IAddressableViewAnalyticsData Analytics { get; }

        /// <summary>
        /// Constructor from all tile contract data.
        /// </summary>
        public RouteSegmentLeaderboardTileViewModel(
            RouteSegmentLeaderboardTileViewModelContractData leaderboard) : base(string.Empty)
        {
            // A null contract is rejected up front; its individual fields may still be null.
            if (leaderboard == null)
            {
                throw new ArgumentNullException(nameof(leaderboard));
            }

            Id = leaderboard.Id;
            Name = leaderboard.Name;
            Type = leaderboard.Type;
            ClimbCategory = leaderboard.ClimbCategory;
            // Unlike the trophy and collection models, the action is created even when the URL is
            // null or empty.
            AppAction = new RemoteAppAction(leaderboard.AppActionUrl, null);
            LeaderboardTitle = leaderboard.LeaderboardTitle;
            // A missing list becomes an empty one, so views can enumerate both leaderboards
            // without null checks; each entry list is newly built, not the contract's own.
            Leaderboard = leaderboard.Leaderboard?.Select(l => new RouteSegmentLeaderboardEntry(l)).ToList() ?? new();
            FriendsLeaderboardTitle = leaderboard.FriendsLeaderboardTitle;
            FriendsLeaderboard = leaderboard.FriendsLeaderboard?.Select(l => new RouteSegmentLeaderboardEntry(l)).ToList() ?? new();
            Analytics = new TileAddressableAnalyticsData("route-segment-leaderboard-tile", Id);
        }
    }
}
