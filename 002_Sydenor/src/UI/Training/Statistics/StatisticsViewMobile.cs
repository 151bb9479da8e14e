/*
 * Mobile version of the statistics screen. It uses larger grid cells and titles and adds no tiles
 * beyond the shared ones. `SetSize` switches between a full layout and a compact one. The compact
 * layout hides the TSS/IF tile and the activity title, renames the route title, and stacks the
 * title and both grids against the bottom edge. The full layout restores the top-down placement by
 * calling `LayoutChildren` directly.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticsViewMobile : StatisticsViewBase
    {
        public override void SetSize(bool compact)
        {
            tssIfStatistic.Active = !compact;
            activityStatsTitleLabel.Active = !compact;
            routeStatsTitleLabel.Text = I18n.Training.Get(compact ? "statisticsStatisticsTitleCompact" : "statisticsRouteStatisticsTitle");
            
            if (compact)
            {
                // Edges are set so that the blocks stack upward with 10 between them. Example:
                // with a view height of 720 and grids 156 high, the bottoms are 710 for activity,
                // 544 for route and 378 for the title.
                activityStats.Left = routeStats.Left;
                activityStats.Bottom = Height - 10f;
                routeStats.Bottom = Height - 10f - activityStats.Height - 10f;
                routeStatsTitleLabel.Bottom = Height - 10f - activityStats.Height - 10f - routeStats.Height - 10f;
            }
            else
            {
                // Centring the activity grid on the route grid before `LayoutChildren` undoes the
                // left alignment that compact mode applied.
                activityStats.CenterX = routeStats.CenterX;
                LayoutChildren();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            // With 167-wide cells and a spacing of 5, a width of 684 fits 4 route tiles (683), and
            // a width of 855 fits exactly 5 activity tiles. The tiles take one row of 156 in each
            // grid.
            routeStats.Size = new Vector2(684f, 156f);
            activityStats.Size = new Vector2(855, 156f);
            routeStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsRouteStatisticsTitle"), 36);
            activityStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsActivityStatisticsTitle"), 36);
        }
        
        protected override void SetGridLayout(GridLayoutGroup grid)
        {
            grid.cellSize = new Vector2(167f, 156f);
            grid.spacing = new Vector2(5, 6);
        }

        private float GetTopOffset()
        {
            // Exact `float` matches on `UIScale`; scales not listed get no upward shift.
            switch (Controller.UIScale)
            {
                case 1f: case 1.1f: return 50f;
                case 1.2f: case 1.3f: return 80f;
                default: return 0f;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            routeStatsTitleLabel.Size = new Vector2(Width, 40f);
            activityStatsTitleLabel.Size = new Vector2(Width, 40f);

            routeStatsTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 110.5f - GetTopOffset(), 0, 0);
            routeStats.Layout(0.5f, 0f, 0.5f, 0f, 0, 168.5f - GetTopOffset(), 0, 0);
            activityStatsTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 330.5f - GetTopOffset(), 0, 0);
            activityStats.Layout(0.5f, 0f, 0.5f, 0f, 0, 388.5f - GetTopOffset(), 0, 0);
        }
    }
}
