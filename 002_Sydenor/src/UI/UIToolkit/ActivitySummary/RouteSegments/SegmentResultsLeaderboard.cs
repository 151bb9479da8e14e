using System;
using Sydenor.Backend.Training.Route.RouteSegments;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary.RouteSegments
{
    /// <summary>
    /// The rider's result on one segment of the ride: time, place among the riders, and a button
    /// that opens the segment's full leaderboard by segment id.
    /// </summary>
    public class SegmentResultsLeaderboard : UitkTemplateScript
    {
        public SegmentResultsLeaderboard(VisualElement root, RouteSegmentResult result, Action<string> showFullLeaderboardAction)
            : base(root)
        {
            root.AssertQ<Label>("SegmentName").text = result.Segment.Name;
            root.AssertQ<RemoteImage>("Avatar").Url = result.ProfileImageUrl;
            root.AssertQ<Label>("Username").text = result.Username;
            root.AssertQ<Label>("Time").text = result.IsValid ? TimeFormatter.Format(result.Time, TimeFormat.Style16) : "-";
            root.AssertQ<Label>("Position").text = $"{result.ExpectedResult.Position}/{result.ExpectedResult.TotalRiders}";
            root.AssertQ("NewPr").SetDisplay(result.OvercomePr);
            root.AssertQ("NewBest").SetDisplay(result.OvercomeBest);
            root.AssertQ("Top10").SetDisplay(result.InTop10);
            root.AssertQ<Button>("ShowFullLeaderboardButton").Clicked(() => showFullLeaderboardAction?.Invoke(result.Segment.Id));
        }
    }
}
