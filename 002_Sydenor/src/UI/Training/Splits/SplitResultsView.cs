/*
 * Hosts the training split overlay: a split panel on the left and, beside it, a grid of
 * SplitResultView rows, three per column, filled column by column. Awake adds the
 * SplitResultsViewController whose local settings give the UI scale, so Controller must exist
 * before sizing or layout run. The controller pushes rows by index and swaps the panel type, while
 * each Update recomputes how many columns fit.
 */
using System.Linq;
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResultsView : UIView
    {
        public const int ResultsPerColumn = 3;
        protected const int inset = 10;
        protected const int height = 95;

        protected SplitPanelViewBase splitPanelView;
        protected UIRect resultsPanel;

        /// <summary>
        /// The number of result columns, calculated based on available view space
        /// </summary>
        public int ResultColumns { get; protected set; }
        public SplitResultsViewController Controller { get; private set; }

        public int DisplayedResults => resultsLayout.transform.childCount;

        private GridLayoutGroup resultsLayout;

        /// <summary>
        /// Screen width in view units minus an inset on each side, at a fixed height of 95; at
        /// scale 1 on a 1920-pixel screen this gives 1900 by 95.
        /// </summary>
        private Vector2 GetSize() => 
            new(Screen.width / UIUtils.GetScale(Controller.SettingsLocal.UIScale) - 2 * inset / UIUtils.GetScale(Controller.SettingsLocal.UIScale), height);

        protected override void Awake() 
        {
            base.Awake();

            Controller = AddComponent<SplitResultsViewController>();
        }

        protected override void Initialize() 
        {
            base.Initialize();

            RaycastTarget = false;
            Size = GetSize();

            resultsPanel = UIRect.Create<UIRect>(transform);
            resultsLayout = resultsPanel.AddComponent<GridLayoutGroup>();
            resultsLayout.cellSize = new Vector2(311f, 29f);
            resultsLayout.spacing = new Vector2(4f, 4f);
            resultsLayout.startCorner = GridLayoutGroup.Corner.UpperLeft;
            resultsLayout.startAxis = GridLayoutGroup.Axis.Vertical;
            resultsLayout.childAlignment = TextAnchor.UpperLeft;
            // A fixed row count with a vertical start axis fills each column top to bottom, so the
            // fourth result opens the second column.
            resultsLayout.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            resultsLayout.constraintCount = ResultsPerColumn;            
        }

        protected override void Update()
        {
            base.Update();
            
            CalculateResultsColumnsCount();
        }

        private void CalculateResultsColumnsCount()
        {
            var columns = 1;
            while (CalculateResultsWidth(columns) < Width * UIUtils.GetScale(Controller.SettingsLocal.UIScale)) columns++;
            ResultColumns = Mathf.Max(columns - 1, 1);
        }

        private float CalculateResultsWidth(int columns) =>
            311f * UIUtils.GetScale(Controller.SettingsLocal.UIScale) +
            columns * 311 * UIUtils.GetScale(Controller.SettingsLocal.UIScale);

        private SplitResultView AddResultView()
        {
            return UIRect.Create<SplitResultView>(resultsPanel.transform);
        }

        private SplitResultView GetResultView(int index)
        {
            // Only one view is appended per call, so indices must be filled in ascending order, as
            // the controller's loop does.
            if (index > resultsLayout.transform.childCount - 1)
                return AddResultView();

            var resultViewRect = resultsLayout.transform.GetChild(index);
            return resultViewRect.GetComponent<SplitResultView>();
        }

        public void SetResultView(int index, int rank, Color riderColor,
            string avatarUrl, string riderName, double time, double leaderTime, bool mainRider = false, bool leader = false)
        {
            var view = GetResultView(index);
            view.Set(rank, riderColor, avatarUrl, riderName, time, leaderTime, mainRider, leader);
        }

        private void RemoveResultView(int index)
        {
            if (index >= resultsLayout.transform.childCount)
                return;

            Destroy(resultsLayout.transform.GetChild(index).gameObject);
        }

        public void UpdateApproachingSplitPanel(string splitName, double splitDistance, double mainRiderDistance)
        {
            // Unity's object truth test also treats a destroyed panel as absent; otherwise an
            // existing approaching panel only gets a new distance.
            if (!splitPanelView || splitPanelView is OnSplitPanelView)
            {
                splitPanelView = UIRect.Create<ApproachingSplitPanelView>(transform);            
                (splitPanelView as ApproachingSplitPanelView).Set(splitName, splitDistance, Controller.UnitSystem);
           
                NeedsLayoutChildren = true;
            }
            else
            {
                (splitPanelView as ApproachingSplitPanelView).UpdatePanel(mainRiderDistance, Controller.UnitSystem);
            }
        }

        public void ShowOnSplitPanel(string splitName, string riderName, int riderRank, double riderTime)
        {
            // Dereferences the current panel, so one must already exist.
            Destroy(splitPanelView.gameObject);
            
            splitPanelView = UIRect.Create<OnSplitPanelView>(transform);
            (splitPanelView as OnSplitPanelView).Set(splitName, riderName, riderRank, riderTime);
            
            NeedsLayoutChildren = true;
        }

        public void RemoveResults(int count)
        {
            // Destroy takes effect after the frame, so childCount stays fixed in the loop and
            // subtracting i walks back over the last count children; zero or less removes nothing.
            for (var i = 0; i < count; i++)
                RemoveResultView(resultsLayout.transform.childCount - 1 - i);
        }
        
        protected override void LayoutChildren() 
        {
            base.LayoutChildren();

            Size = GetSize();
            if (splitPanelView != null) 
            {
                splitPanelView.Layout();
                resultsPanel.Size = new Vector2(Width - (splitPanelView.Width / UIUtils.GetScale(Controller.SettingsLocal.UIScale) + inset / UIUtils.GetScale(Controller.SettingsLocal.UIScale)), height);
                resultsPanel.Layout(0f, 0f, 0f, 0f, splitPanelView.Width + inset, 0f, 0f, 0f);
            }
        }
    }
}
