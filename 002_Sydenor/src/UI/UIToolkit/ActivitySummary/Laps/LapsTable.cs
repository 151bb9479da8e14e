/*
 * Builds the laps table. Set hides the whole table when there is no data; otherwise it clears the
 * list and adds the summary row first, then one row per lap, each cloned from the row template.
 */
using System;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;
// ReSharper disable CheckNamespace
namespace Sydenor.UI.UIToolkit.ActivitySummary.Laps
{
    public class LapsTable : UitkTemplateScript
    {
        private readonly VisualTreeAsset lapRowTemplate;
        private readonly VisualElement lapsList;
        private readonly Button showMoreButton;

        public LapsTable(VisualElement root, VisualTreeAsset lapRowTemplate) : base(root)
        {
            this.lapRowTemplate = lapRowTemplate;

            lapsList =  root.Q("LapsList");
            showMoreButton = Root.AssertQ<Button>("ShowMoreButton");
        }

        public void Set(ActivitySummaryLapsViewModel data, Action showMoreAction)
        {
            // With null data, the table is hidden but the rows from an earlier call stay in the
            // list.
            if(data == null)
            {
                SetDisplay(false);
                return;
            }
            SetDisplay(true);
            // Clearing first lets repeated Set calls replace the rows instead of appending to
            // them.
            lapsList.Clear();
            
            // The summary row always comes first, and isSummary gives it the highlighted
            // background.
            lapsList.Add(CreateLapRow(data.Summary, true).Root);

            foreach (var lap in data.Laps)
            {
                lapsList.Add(CreateLapRow(lap).Root);
            }
            
            showMoreButton.Clicked(showMoreAction, "laps/show-more");
        }
        
        private LapTableRow CreateLapRow(ActivitySummaryLapViewModel lap, Boolean isSummary = false)
        {
            var entryItem = (VisualElement)lapRowTemplate.CloneTree();
            // These are the same row settings as the leaderboard uses: no flex shrinking and a
            // 2-pixel top margin.
            entryItem.style.flexShrink = 0f;
            entryItem.style.marginTop = 2;

            return new LapTableRow(entryItem, lap, isSummary);
        }
    }
}
