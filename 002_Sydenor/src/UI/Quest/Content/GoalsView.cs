/*
 * Shows goal rows from the container's data in a vertical stack and wires their buttons into UI
 * navigation. Awake gets a control component from the subclass hook, and OnEnable asks it to
 * reload goals. Populate hands the data list to SetGoals, which reuses or creates one TView per
 * goal, destroys rows left over, and flags layout and a navigation update. LayoutChildren stacks
 * the rows with 8-unit gaps. GetBorderNodes and Navigation build nodes only from rows that have an
 * active CTA or claim button, and chain those nodes vertically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Goal.Model;
using Sydenor.UI.Common.Content.ContainerViews;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Quest.Content.ControlComponents;

namespace Sydenor.UI.Quest.Content
{
    /// <summary>
    /// TData is the row data type that each TView receives. TRewardData appears here only to
    /// complete the TViewModel constraint.
    /// </summary>
    public class GoalsView<TView, TViewModel, TData, TRewardData>
        : SingleDataContainerView<DetailPageContainer<TViewModel>>
        where TView : GoalView
        where TViewModel: GoalsViewModel<TData, TRewardData>
        where TData: GoalData
    {
        /// <summary>
        /// Subclasses use this in their CTA and claim callbacks. It must be set before OnEnable
        /// calls ReloadGoals on it.
        /// </summary>
        protected IGoalControlComponent controlComponent;
        /// <summary>
        /// Rows in display order; after SetGoals, entry i shows goals[i].
        /// </summary>
        private readonly List<TView> goalViews = new List<TView>();

        /// <summary>
        /// A 1-by-80 spacer created in Initialize and moved to the last row's bottom in
        /// LayoutChildren.
        /// </summary>
        private UIRect bottomMargin;
        
        protected override void Awake()
        {
            base.Awake();

            // The base CreateControlComponent throws, so every concrete subclass must override it
            // or Awake fails.
            controlComponent = CreateControlComponent();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            controlComponent.ReloadGoals();
        }

        protected virtual IGoalControlComponent CreateControlComponent()
        {
            throw new NotImplementedException("Create controlComponent in derived class");
        }

        protected override void Initialize()
        {
            base.Initialize();

            bottomMargin = UIRect.Create< UIRect>(transform);
            bottomMargin.Size = new UnityEngine.Vector2(1, 80);
        }

        protected override void Populate()
        {
            var goals = ContentContainer.Data.Data;

            // An empty list only logs a warning and returns here, so a SetGoals override that
            // handles empty lists is not reached through this path.
            if (goals.IsNullOrEmpty())
            {
                log.Warn("Goals are empty on detail screen");
                return;
            }

            SetGoals(goals);
        }

        public virtual void SetGoals(List<TData> goals)
        {
            // A null or empty list leaves the existing views untouched.
            if (IsDestroyed() || goals.IsNullOrEmpty())
            {
                return;
            }

            // Views are reused by index; if the new list is shorter, extra old views are removed.
            for (var i = 0; i < goals.Count ; i++)
            {
                var view = CreateOrGetView(i);
                SetGoalView(view, goals[i]);
            }

            // Walks backwards so RemoveAt never shifts an index still to be visited; with 5 old
            // rows and 3 goals it removes index 4, then index 3.
            for (var i = goalViews.Count - 1; i >= goals.Count; i--)
            {
                Destroy(goalViews[i].gameObject);
                goalViews.RemoveAt(i);
            }
            
            NeedsLayoutChildren = true;
            // Raised because the set of rows and active buttons may have changed, so the owner can
            // rebuild navigation.
            NeedsNavigationUpdate?.Invoke();
        }

        private TView CreateOrGetView(int index)
        {
            // Equivalent to index < Count. SetGoals asks for indices in ascending order from 0, so
            // a new view is always appended at exactly this index.
            if (index <= goalViews.Count - 1)
            {
                return goalViews[index];
            }

            var goalView = UIRect.Create<TView>(transform);
            
            goalViews.Add(goalView);

            return goalView;
        }

        /// <summary>
        /// Passes no CTA or claim callbacks and metric units; subclasses override this to supply
        /// callbacks.
        /// </summary>
        protected virtual void SetGoalView(TView view, TData data)
        {
            SetGoalView(view, data, null, null);
        }
        
        protected virtual void SetGoalView(TView view, TData data, Action ctaAction, Action claimAction,
            UnitSystem unitSystem = UnitSystem.Metric)
        {
            view.Set(data, ctaAction, claimAction, unitSystem);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Example: with TopMargin 20 and rows 100 and 120 high, the rows sit at y 20 and 128,
            // and y ends at 256.
            var y = TopMargin;
            
            foreach (var view in goalViews)
            {
                view.Width = HorizontalSpace;
                // Width is set first so that SetPreferredHeight runs against the final width.
                view.SetPreferredHeight();
                view.Position = new UnityEngine.Vector2(LeftMargin, y);

                y += view.Height + 8;
            }

            // With no rows the spacer goes to 0.
            bottomMargin.Top = goalViews.IsNullOrEmpty() ? 0 : goalViews.Last().Bottom;

            Height = GetLowestItemBottom() + 80;
        }

        public override bool HasNodes() => true;

        private List<Node> GetGoalsNodes(UINavigation navigation)
        {
            var nodes = new List<Node>();
            
            foreach (var item in goalViews)
            {
                // Prefers the CTA button when it is active, otherwise uses the claim button; a row
                // with neither active adds no node.
                var button = item.CtaButton.Active ? item.CtaButton.ButtonComponent : item.ClaimButton.ButtonComponent;

                if (item.CtaButton.Active || item.ClaimButton.Active)
                {
                    nodes.Add(navigation.Add(button));
                }
            }

            return nodes;
        }
        
        
        public override Node.NavBox GetBorderNodes(UINavigation navigation)
        {
            var box = base.GetBorderNodes(navigation);

            var nodes = GetGoalsNodes(navigation);

            if (nodes.IsNullOrEmpty())
            {
                return box;
            }
            
            return new Node.NavBox(nodes.First(), nodes.First(), nodes.Last(), nodes.First(), null, null,
                null, null,
                box);
        }
        
        public override void Navigation(UINavigation navigation, Node.NavBox surroundings)
        {
            if (goalViews.IsNullOrEmpty())
            {
                return;
            }

            var nodes = GetGoalsNodes(navigation);
            
            if (nodes.IsNullOrEmpty())
            {
                return;
            }
            
            // Moving down from the surrounding Left or Top node enters at the first goal node.
            surroundings.Left.Down(nodes[0]);
            surroundings.Top.Down(nodes[0]);
            
            for (int i = 0; i < nodes.Count; i++)
            {
                // For 3 nodes: n0 links up to surroundings.Top and down to n1, n1 links to n0 and
                // n2, and n2 links up to n1 and down to surroundings.Left.
                var previousNode = i > 0 ? nodes[i - 1] : surroundings.Top;
                var nextNote = i < nodes.Count - 1 ? nodes[i + 1] : surroundings.Left;
                
                nodes[i].Up(previousNode).Down(nextNote);
            }
        }
    }
}
