/*
 * Shows one leaderboard panel per segment result inside the "Content" container, and hides the
 * whole summary when there is no data. Set clears the old panels first, so each call rebuilds the
 * list. Each panel is cloned from the template found at construction and gets the caller's
 * show-full-leaderboard callback.
 */
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Training.Route.RouteSegments;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using System;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary.RouteSegments
{
    public class RouteSegmentsSummary : UitkTemplateScript
    {
        private readonly VisualTreeAsset leaderboardTemplate;

        private readonly VisualElement scrollViewContent;

        public RouteSegmentsSummary(VisualElement root) : base(root)
        {
            // The leaderboard template is read once here and cloned for every panel that Set
            // builds.
            leaderboardTemplate = root.AssertQ("SegmentResultsLeaderboard").GetTemplate();

            scrollViewContent = root.AssertQ("Content");
        }

        public void Set(ActivitySummaryRouteSegmentsViewModel data, Action<string> showFullLeaderboardAction)
        {
            if (data == null || data.SegmentsResults.IsNullOrEmpty())
            {
                SetDisplay(false);
                return;
            }
            SetDisplay(true);
            scrollViewContent.Clear();

            for (int i = 0; i < data.SegmentsResults.Count; i++)
            {
                // A result with no expected result gets no panel; a warning is logged and the loop
                // moves to the next result.
                if (data.SegmentsResults[i].ExpectedResult == null)
                {
                    Log.Warn("RouteSegmentsSummary: Segment result missing expected result, skipping leaderboard.");
                    continue;
                }
                var leaderboard = new SegmentResultsLeaderboard(leaderboardTemplate.CloneTree(), data.SegmentsResults[i], showFullLeaderboardAction);
                // The result at index 0 gets no left margin and every later result gets 24, which
                // spaces the panels apart.
                leaderboard.Root.style.marginLeft = i == 0 ? 0 : 24;
                scrollViewContent.Add(leaderboard.Root);
            }
        }
    }
}
