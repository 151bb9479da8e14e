/*
 * List of weekly goals below the header. Populate copies the container's goals into a pool of
 * WeeklyGoalView rows reused by index. Each row gets a call-to-action that follows the goal's deep
 * link and a claim action that claims through the weekly goal manager. A successful claim shows a
 * coin reward dialog whose callback publishes WeeklyGoalClaimedMessage; a false result shows an
 * error toast, and an exception is logged. LayoutChildren stacks the rows, and the navigation
 * methods chain each row's active button into a vertical list linked to the surrounding nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.User;
using Sydenor.Backend.WeeklyGoal;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Dialog.GoalReward;
using Sydenor.UI.Common.Navigation;
using static Sydenor.UI.Common.Navigation.Node;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine.UI;

namespace Sydenor.UI.Quest.Content
{
    public class WeeklyGoalsTableView : SingleDataContainerView<Backend.ContentProvider.Container.DetailPageDataTableContainer<WeeklyGoalsTableViewModel>>
    {
        /// <summary>
        /// Row pool in display order. After SetGoals, index i shows goals[i].
        /// </summary>
        private readonly List<WeeklyGoalView> goalViews = new List<WeeklyGoalView>();
        
        /// <summary>
        /// Spacer 1 wide and 80 tall, moved to the last row's bottom in LayoutChildren.
        /// </summary>
        private UIRect bottomMargin;

        private IUiAnalyticsManager uiAnalyticsManager;
        private WeeklyGoalManager weeklyGoalsManager;
        private IUserProfileManager userProfileManager;
        private IEventAggregator messenger;
        private DeepLinkProcessor deepLinkProcessor;

        protected override void Initialize()
        {
            base.Initialize();
            
            bottomMargin = UIRect.Create<UIRect>(transform);
            bottomMargin.Size = new UnityEngine.Vector2(1f, 80);
            
            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
            weeklyGoalsManager = IoC.Get<WeeklyGoalManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
            messenger = IoC.Get<IEventAggregator>();
            deepLinkProcessor = IoC.Get<DeepLinkProcessor>();
        }

        protected override void Populate()
        {
            base.Populate();

            var data = ContentContainer.Data;
            
            if (data == null) 
                return;

            // An empty list clears the views from an earlier populate.
            if (data.Goals.IsNullOrEmpty())
            {
                SetGoals(new List<WeeklyGoalData>());
                return;
            }
            
            SetGoals(data.Goals.ToList());
        }

        private void SetGoals(List<WeeklyGoalData> goals)
        {
            if (IsDestroyed() || goals == null)
                return;

            // Views are reused by index; if the new list is shorter, extra old views are removed.
            for (int i = 0; i < goals.Count; i++)
            {
                var view = CreateOrGetView(i);
                SetGoalView(view, goals[i]);
            }

            // Walks backward so RemoveAt does not shift indexes still to be visited; for example,
            // 5 views and 3 goals remove index 4, then 3.
            for (int i = goalViews.Count - 1; i >= goals.Count; i--)
            {
                UnityEngine.Object.Destroy(goalViews[i].gameObject);
                goalViews.RemoveAt(i);
            }
            
            NeedsLayoutChildren = true;
            // Tells the owner to rebuild navigation because the rows' buttons may have changed;
            // nothing happens if no handler is set.
            NeedsNavigationUpdate?.Invoke();
        }

        private WeeklyGoalView CreateOrGetView(int index)
        {
            // Because SetGoals asks for indexes in order, a missing index always equals Count, so
            // Add puts the new view at that index.
            if (index <= goalViews.Count - 1)
                return goalViews[index];

            var view = UIRect.Create<WeeklyGoalView>(transform);
            goalViews.Add(view);
            return view;
        }

        private void SetGoalView(WeeklyGoalView view, WeeklyGoalData data)
        {
            // Both actions capture the data of this goal.
            view.Set(data, 
                ctaAction: () => { 
                    uiAnalyticsManager.SendInteraction(this, $"{data.Id}/invoke");
                    // Without a deep link only the analytics event is sent.
                    if (!string.IsNullOrEmpty(data.DeepLinkUrl))
                        deepLinkProcessor.ProcessDeepLink(new Uri(data.DeepLinkUrl));
                },
                claimAction: () => { 
                    // The claim is started without being awaited; ClaimGoal catches and logs its
                    // own exceptions.
                    SafeAsyncCallExtension.AsyncCall(ClaimGoal());
                }, 
                userProfileManager.GetUser().UnitSystem);

            // Analytics are sent before the claim, so a failed claim is still recorded as a claim
            // interaction.
            async Task ClaimGoal()
            {
                try
                {
                    uiAnalyticsManager.SendInteraction(this, $"{data.Id}/claim");
                    if (await weeklyGoalsManager.ClaimWeeklyGoal(data.Id))
                        GoalRewardViewFactory.ShowCoinsReward(data.CoinsForCompletion, PublishClaimMessage);
                    else
                        new Toast(Backend.Translation.I18n.Get("WeeklyGoalsFailedToClaimReward"), ToastStyle.Error).Show(null, true);
                }
                catch (Exception e)
                {
                    log.Error(e, "WeeklyGoals claim action failed for goal {GoalId}", data.Id);
                }
            }
        }

        private void PublishClaimMessage()
        {
            messenger.PublishOnUIThread(new WeeklyGoalClaimedMessage());
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Rows stack down from TopMargin with 8 between them; for example, rows 120 tall
            // starting at 40 are placed at 40, 168 and 296.
            var y = TopMargin;

            foreach (var goalView in goalViews)
            {
                goalView.Width = HorizontalSpace;
                goalView.SetPreferredHeight();
                goalView.Position = new UnityEngine.Vector2(LeftMargin, y);
                y += goalView.Height + 8;
            }

            // With no rows the spacer goes back to 0.
            bottomMargin.Top = !goalViews.IsNullOrEmpty() ? goalViews[goalViews.Count - 1].Bottom : 0;

            // Height is the lowest child bottom plus 80.
            Height = GetLowestItemBottom() + 80;
        }

        public override bool HasNodes()
        {
            // Always reports nodes, even with no rows; in that case Navigation returns early and
            // GetBorderNodes falls back to the base nodes.
            return true;
        }

        private List<Node> GetGoalsNodes(UINavigation navigation)
        {
            List<Node> list = new List<Node>();
            
            foreach (var goalView in goalViews)
            {
                // The call-to-action button takes precedence over the claim button, and rows with
                // neither active are skipped.
                Button button = goalView.CtaButton.Active ? goalView.CtaButton.ButtonComponent : goalView.ClaimButton.ButtonComponent;
                
                if (!goalView.CtaButton.Active && !goalView.ClaimButton.Active)
                    continue;
                
                list.Add(navigation.Add(button));
            }

            return list;
        }
        
        public override NavBox GetBorderNodes(UINavigation navigation)
        {
            var nodes = base.GetBorderNodes(navigation);
            
            var goalsNodes = GetGoalsNodes(navigation);
            if (goalsNodes.IsNullOrEmpty())
                return nodes;

            // The first row is both the left and the top entry and the last row is the bottom
            // exit; the base nodes are passed as topNodes.
            return new NavBox(
                left: goalsNodes.First(),
                bottom: goalsNodes.Last(),
                top: goalsNodes.First(),
                topNodes: nodes);
        }

        public override void Navigation(UINavigation navigation, NavBox surroundings)
        {
            if (goalViews.IsNullOrEmpty())
                return;
            
            var goalsNodes = GetGoalsNodes(navigation);

            if (goalsNodes.IsNullOrEmpty())
                return;
            
            // Moving down from the left or top neighbor lands on the first row.
            surroundings.Left.Down(goalsNodes[0]);
            surroundings.Top.Down(goalsNodes[0]);
            for (int i = 0; i < goalsNodes.Count; i++)
            {
                // Rows chain vertically: the first goes up to surroundings.Top and the last goes
                // down to surroundings.Left. For example, with three rows, row 0 goes up to Top
                // and down to row 1, and row 2 goes down to Left.
                Node up = i > 0 ? goalsNodes[i - 1] : surroundings.Top;
                Node down = i < goalsNodes.Count - 1 ? goalsNodes[i + 1] : surroundings.Left;
                goalsNodes[i].Up(up).Down(down);
            }
        }
    }
}
