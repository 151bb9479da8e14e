/*
 * Desktop version of the statistics screen. It adds W/kg, FTP and cadence tiles to the activity
 * grid and uses fixed pixel sizes for both grids. `SetSize` switches between a full layout and a
 * compact one: the compact layout hides those three extra tiles and widens the activity grid so
 * the remaining five tiles fit in one row. `LayoutChildren` stacks the titles and grids from the
 * top, moved up by an offset chosen from the controller's UI scale.
 */
using Units = Sydenor.Backend.Utils.Units;
using Sydenor.Backend.Translation;
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.Statistics
{
    public class StatisticsViewDesktop : StatisticsViewBase
    {
        private const string wpkgBackgroundImage = "Images/Statistics/statsBackgroundWpkg";
        private const string ftpBackgroundImage = "Images/Statistics/statsBackgroundFtp";
        private const string cadenceBackgroundImage = "Images/Statistics/statsBackgroundCadence";

        private StatisticView ftpStatistic;
        private StatisticView wpkgStatistic;
        private StatisticView cadenceStatistic;
        
        public override void SetSize(bool compact)
        {
            // The three desktop-only tiles are inactive in compact mode, so the grid lays out only
            // the remaining five.
            ftpStatistic.Active = !compact;
            wpkgStatistic.Active = !compact;
            cadenceStatistic.Active = !compact;
            SetActivityStatisticsWidth(compact);
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            // With 139-wide cells and a spacing of 4, a width of 570 fits 4 columns (4 × 139 + 3 ×
            // 4 = 568). A height of 132 fits one row of route tiles. A height of 269 fits two rows
            // of activity tiles (2 × 132 + 5).
            routeStats.Size = new Vector2(570f, 132f);
            activityStats.Size = new Vector2(570f, 269f);

            routeStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsRouteStatisticsTitle"), 24);
            activityStatsTitleLabel = CreateStatisticsTitle(I18n.Training.Get("statisticsActivityStatisticsTitle"), 24);
            wpkgStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            ftpStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            cadenceStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            // After base creation, the activity children are power, tssIf, speed, energy, heart
            // rate, wpkg, ftp and cadence. These two moves make the order power, wpkg, ftp, tssIf,
            // speed, energy, heart rate, cadence.
            wpkgStatistic.transform.SetSiblingIndex(1);
            ftpStatistic.transform.SetSiblingIndex(2);
        }
        
        public void SetWpkgStatistic(double averageWpkg, double maxWpkg)
        {
            string[] partsAverageWpkg = Units.FormatWkgParts(averageWpkg);
            string[] partsMaxWpkg = Units.FormatWkgParts(maxWpkg);
            // W/kg passes `null` units, so its badge is hidden.
            wpkgStatistic.Set(wpkgBackgroundImage, I18n.Training.Get("statisticsWpkgTitle"), double.IsNaN(averageWpkg) ? "N/A" : partsAverageWpkg[0], null, StatisticView.BadgeSize.Normal, double.IsNaN(maxWpkg) ? "N/A" : partsMaxWpkg[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }
        
        public void SetFtpStatistic(double averageFtp, double maxFtp)
        {
            string[] partsAverageFtp = Units.FormatFtpParts(averageFtp);
            string[] partsMaxFtp = Units.FormatFtpParts(maxFtp);
            ftpStatistic.Set(ftpBackgroundImage, I18n.Training.Get("statisticsFtpTitle"), double.IsNaN(averageFtp) ? "N/A" : partsAverageFtp[0], partsAverageFtp[1], StatisticView.BadgeSize.Wide, double.IsNaN(maxFtp) ? "N/A" : partsMaxFtp[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }
        
        public void SetCadenceStatistic(double averageCadence, double maxCadence)
        {
            string[] partsAverageCadence = Units.FormatCadenceParts(averageCadence);
            string[] partsMaxCadence = Units.FormatCadenceParts(maxCadence);
            // Cadence units are upper-cased and shown in the wide badge, like heart rate.
            cadenceStatistic.Set(cadenceBackgroundImage, I18n.Training.Get("statisticsCadenceTitle"), double.IsNaN(averageCadence) ? "N/A" : partsAverageCadence[0], partsAverageCadence[1].ToUpper(), StatisticView.BadgeSize.Wide, double.IsNaN(maxCadence) ? "N/A" : partsMaxCadence[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }
        
        protected override void SetGridLayout(GridLayoutGroup grid)
        {
            grid.cellSize = new Vector2(139, 132);
            grid.spacing = new Vector2(4, 5);
        }

        /// <summary>
        /// Exact `float` matches on `UIScale`; any other scale, including values between the listed
        /// ones, gives 0. Example: at scale 1.4 the route title moves from 110.5 to 70.5.
        /// </summary>
        private float GetTopOffset()
        {
            switch (Controller.UIScale)
            {
                case 1f: return 0f;
                case 1.1f: case 1.2f: return 30f;
                case 1.3f: return 30f;
                case 1.4f: return 40f;
                case 1.5f: return 50f;
                default: return 0f;
            }
        }
        
        private void SetActivityStatisticsWidth(bool compact)
        {
            // At width 711, five columns fit exactly (5 × 139 + 4 × 4 = 711), so the five visible
            // compact tiles share one row. At 570, the eight tiles take 4 columns in 2 rows.
            activityStats.Size = new Vector2(compact ? 711 : 570, 269);
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            routeStatsTitleLabel.Size = new Vector2(Width, 30);
            activityStatsTitleLabel.Size = new Vector2(Width, 30);

            routeStatsTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 110.5f - GetTopOffset(), 0, 0);
            routeStats.Layout(0.5f, 0f, 0.5f, 0f, 0, 168.5f - GetTopOffset(), 0, 0);
            activityStatsTitleLabel.Layout(0.5f, 0f, 0.5f, 0f, 0, 330.5f - GetTopOffset(), 0, 0);
            activityStats.Layout(0.5f, 0f, 0.5f, 0f, 0, 388.5f - GetTopOffset(), 0, 0);
        }
    }
}
