/*
 * Builds the flyby riders list from a view model and links the resulting rows for UitkNavigation.
 * Set hides the whole table when there are no riders. Otherwise it shows a spinner sized to the
 * rows, awaits a caller-supplied function over the rider list, and then clones at most ten rows
 * through CreateRiderItem. Each row's add-friend callback fires an analytics event before
 * delegating. NestedNavigation finds rows by their style class, so it only sees rows that Set has
 * already added. It links each row's background and its displayed add-friend button up, down, left
 * and right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class FlybyRidersTable : UitkTemplateScript
    {
        /// <summary>
        /// Added to every cloned row; NestedNavigation finds the rows by this class.
        /// </summary>
        private const string RiderItemUssClassName = "rider-item";
        /// <summary>
        /// Height plus top margin is the per-row space used to size the loading spinner.
        /// </summary>
        private const float RiderItemHeight = 72f;
        private const float RiderItemTopMargin = 2f;
        /// <summary>
        /// Riders past this index are not turned into rows.
        /// </summary>
        private const int MaxDisplayedRiders = 10;
        
        private readonly VisualTreeAsset riderItemTemplate;
        private readonly VisualElement ridersList;
        private readonly VisualElement header;
        private readonly VisualElement footer;
        private readonly LoadingSpinner loadingSpinner;

        public FlybyRidersTable(VisualElement root, VisualTreeAsset riderItemTemplate) : base(root)
        {
            this.riderItemTemplate = riderItemTemplate;
            ridersList = root.Q("RidersList");
            
            header = Root.AssertQ("Header");
            footer = Root.AssertQ("Footer");
            
            loadingSpinner = Root.AssertQ<LoadingSpinner>("LoadingSpinner");
        }

        public async Task Set(ActivitySummaryFlyByRidersViewModel viewModel, Func<List<ActivitySummaryFlyByRiderViewModel>, Task> setRidersAsFriendsFunc, Func<string, Task> addFriendAction)
        {
            var ridersInfo = viewModel.FlyByRiders;
            // A null or empty rider list hides the whole table and skips the friend lookup
            // entirely.
            if (ridersInfo.IsNullOrEmpty())
            {
                SetDisplay(false);
                return;
            }

            // Example: 3 riders give 3 * (72 + 2) = 222 for the spinner height.
            loadingSpinner.style.height = ridersInfo.Count * (RiderItemHeight + RiderItemTopMargin);
            loadingSpinner.SetDisplay();
            ridersList.SetDisplay(false);
            footer.SetDisplay(false);
            try
            {
                // Rows are created only after this completes, so they read the rider view models
                // as this function leaves them.
                await setRidersAsFriendsFunc(ridersInfo);
            }
            catch (Exception e)
            {
                // A failure is logged as a warning only; the rows are still built from the riders
                // as they are.
                Log.Warn(e, "Failed to identify friends in flyby riders list");
            }
            
            loadingSpinner.SetDisplay(false);
            ridersList.SetDisplay();
            
            // Removes rows from any earlier Set call before the new ones are added.
            ridersList.Clear();
            for (var i = 0; i < ridersInfo.Count && i < MaxDisplayedRiders; i++)
            {
                var riderInfo = ridersInfo[i];
                ridersList.Add(CreateRiderItem(riderInfo, id =>
                {
                    // If ParentScreen is null, the null-conditional yields null and the event name
                    // becomes just "/flyby/add-friend".
                    AnalyticsExtensions.Fire(ParentScreen?.AnalyticName + "/flyby/add-friend", "flyby/add-friend");
                    return addFriendAction(id);
                }).Root);
            }

            // At least one row exists here because empty input returned early. The header's
            // InfoFields gets the first row's button width as its right margin so its columns sit
            // over the row contents.
            header.AssertQ("InfoFields").style.marginRight = ridersList[0].AssertQ<Button>("AddFriendButton").style.width;
        }
        
        public void NestedNavigation(UitkNavigation navigation,
            UitkNavigation.NavInstruction up = default,
            UitkNavigation.NavInstruction down = default,
            UitkNavigation.NavInstruction left = default,
            UitkNavigation.NavInstruction right = default)
        {
            // Navigation is attached to each row's Background element rather than the row root, in
            // the order the query returns them.
            var backgroundItems = Root.Query(className: RiderItemUssClassName).ToList()
                .Select(x => x.AssertQ("Background")).ToList();
            
            for (var i = 0; i < backgroundItems.Count; i++)
            {
                var item = backgroundItems[i];
                // The previous and next row backgrounds are put ahead of the caller's up and down
                // instructions; the first row has no previous row and the last has no next.
                VisualElement prev = i == 0 ? null : backgroundItems[i - 1];
                VisualElement next = i == backgroundItems.Count - 1 ? null : backgroundItems[i + 1];
                
                var addFriendButton = item.AssertQ("AddFriendButton");
                // A button removed from layout, as after a successful request, is not used as a
                // navigation target.
                if (!addFriendButton.GetDisplay()) addFriendButton = null;
                
                item.Navigation(navigation)
                    .Left(left.Prepend(addFriendButton))
                    .Right(right.Prepend(addFriendButton))
                    .Up(up.Prepend(prev))
                    .Down(down.Prepend(next));
                
                if (addFriendButton != null)
                {
                    // Left and right from the button both lead back to its row; up and down match
                    // the row's own links.
                    addFriendButton.Navigation(navigation)
                        .Left(item)
                        .Right(item)
                        .Up(up.Prepend(prev))
                        .Down(down.Prepend(next));
                }
            }
        }

        private FlybyRiderItem CreateRiderItem(ActivitySummaryFlyByRiderViewModel riderInfo, Func<string, Task> addFriendAction)
        {
            // Each row is a fresh clone of the template. A zero flex shrink keeps rows from being
            // squeezed, and the top margin matches the spinner sizing.
            var item = (VisualElement)riderItemTemplate.CloneTree();
            item.AddToClassList(RiderItemUssClassName);
 
            item.style.flexShrink = 0;
            item.style.marginTop = RiderItemTopMargin;
            return new FlybyRiderItem(item, riderInfo, addFriendAction);
        }
    }
}
