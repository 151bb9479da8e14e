/*
 * Shared screen for training statistics, used by separate desktop and mobile views. `Awake`
 * attaches a `StatisticsController` and sends a view analytics event. `Initialize` lays a
 * translucent background behind everything and builds two grids of `StatisticView` tiles: one for
 * route values and one for activity values. Each subclass supplies the grid cell settings through
 * `SetGridLayout`, creates the two section titles with `CreateStatisticsTitle`, and decides what
 * `SetSize` shows. The public `Set…Statistic` methods format a value with the backend `Units`
 * helpers, put "N/A" in place of any NaN number, and pass the text to the matching tile.
 */
using Units = Sydenor.Backend.Utils.Units;
using Sydenor.Backend.Translation;
using System;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Training.Statistics
{
    public abstract class StatisticsViewBase : UIView
    {
        /// <summary>
        /// `Resources` path of the full-screen background texture. The constants below are the
        /// per-tile image paths passed to `StatisticView.Set`.
        /// </summary>
        private const string BackgroundImagePath = "Images/Backgrounds/screen-background-half_res";
        
        private const string distanceBackgroundImage = "Images/Statistics/statsBackgroundDistance";
        private const string distanceToFinishBackgroundImage = "Images/Statistics/statsBackgroundFinish";
        private const string elevationBackgroundImage = "Images/Statistics/statsBackgroundElevation";
        private const string slopeBackgroundImage = "Images/Statistics/statsBackgroundSlope";
        private const string powerBackgroundImage = "Images/Statistics/statsBackgroundPower";
        private const string tssIfBackgroundImage = "Images/Statistics/statsBackgroundTssIf";
        private const string speedBackgroundImage = "Images/Statistics/statsBackgroundSpeed";
        private const string energyBackgroundImage = "Images/Statistics/statsBackgroundEnergy";
        private const string heartRateBackgroundImage = "Images/Statistics/statsBackgroundHeart";

        private UIRawImage backgroundImage;

        /// <summary>
        /// Section titles are declared here but created by subclasses; until a subclass assigns
        /// them, they are null.
        /// </summary>
        protected UILabel routeStatsTitleLabel;
        protected UILabel activityStatsTitleLabel;
            
        protected UIRect routeStats;
        protected UIRect activityStats;

        private StatisticView distanceStatistic;
        private StatisticView distanceToFinishStatistic;
        private StatisticView elevationStatistic;
        private StatisticView slopeStatistic;
        protected StatisticView tssIfStatistic;
        private StatisticView powerStatistic;
        private StatisticView speedStatistic;
        private StatisticView energyStatistic;
        private StatisticView heartRateStatistic;

        protected abstract void SetGridLayout(GridLayoutGroup grid);

        public abstract void SetSize(bool compact);

        /// <summary>
        /// Assigned once in `Awake`; subclasses read `Controller.UIScale` to shift their layout.
        /// </summary>
        public StatisticsController Controller { get; private set; }
        
        protected override void Awake()
        {
            base.Awake();
            Controller = this.AddComponent<StatisticsController>();
            
            // The returned task is handed to `AsyncCall` instead of being awaited, so `Awake` does
            // not wait for the event to be sent.
            this.GetAnalytics()
                .GetViewTypeAnalyticEvent("StatisticsView")
                .SendAsync()
                .AsyncCall();
        }

        protected override void Initialize()
        {
            base.Initialize();
            
            RaycastTarget = false;
            
            backgroundImage = UIRect.Create<UIRawImage>(transform, "backgroundImage");
            backgroundImage.Texture = Resources.Load<Texture>(BackgroundImagePath);
            // Moving the image to the first sibling makes it render behind the grids and titles
            // created after it.
            backgroundImage.SetAsFirstSibling();
            backgroundImage.Alpha = 0.88f;
            
            routeStats = UIRect.Create<UIRect>(transform);
            // `SetGridLayout` runs here, inside base `Initialize`, before the subclass's own
            // `Initialize` body. An override therefore cannot rely on fields that the subclass
            // sets later.
            SetGridLayout(routeStats.AddComponent<GridLayoutGroup>());
            // The grid places tiles in creation order: distance, to finish, elevation, slope.
            distanceStatistic = UIRect.Create<StatisticView>(routeStats.transform);
            distanceToFinishStatistic = UIRect.Create<StatisticView>(routeStats.transform);
            elevationStatistic = UIRect.Create<StatisticView>(routeStats.transform);
            slopeStatistic = UIRect.Create<StatisticView>(routeStats.transform);

            activityStats = UIRect.Create<UIRect>(transform);
            SetGridLayout(activityStats.AddComponent<GridLayoutGroup>());
            // Activity tiles in creation order: power, TSS/IF, speed, energy, heart rate.
            // Subclasses may add tiles after these or reorder them.
            powerStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            tssIfStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            speedStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            energyStatistic = UIRect.Create<StatisticView>(activityStats.transform);
            heartRateStatistic = UIRect.Create<StatisticView>(activityStats.transform);
        }

        protected UILabel CreateStatisticsTitle(string title, int fontSize)
        {
            // Titles are parented to this view rather than to a grid, so subclasses position them
            // in their own `LayoutChildren`.
            UILabel titleLabel = LabelFactory.Create(transform, fontSize, Fonts.WorkSansBlack);
            titleLabel.Text = title;
            titleLabel.Color = Colors.White;
            return titleLabel;
        }
        
        public void SetDistanceStatistic(double distance, UnitSystem unitSystem)
        {
            // Parts are formatted even for NaN. Only the number is swapped for "N/A", and the unit
            // from `parts[1]` is still shown in the badge.
            string[] parts = Units.FormatDistanceParts(distance, unitSystem);
            distanceStatistic.Set(distanceBackgroundImage, I18n.Training.Get("statisticsDistanceTitle"), double.IsNaN(distance) ? "N/A" : parts[0], parts[1]);
        }
        
        public void SetDistanceToFinishStatistic(double distanceToFinish, UnitSystem unitSystem)
        {
            string[] parts = Units.FormatDistanceParts(distanceToFinish, unitSystem);
            distanceToFinishStatistic.Set(distanceToFinishBackgroundImage, I18n.Training.Get("statisticsToFinishTitle"), double.IsNaN(distanceToFinish) ? "N/A" : parts[0], parts[1]);
        }
        
        public void SetElevationStatistic(double elevation, UnitSystem unitSystem)
        {
            // Elevation uses the climb formatter instead of the distance formatter.
            string[] parts = Units.FormatClimbParts(elevation, unitSystem);
            elevationStatistic.Set(elevationBackgroundImage, I18n.Training.Get("statisticsElevationTitle"), double.IsNaN(elevation) ? "N/A" : parts[0], parts[1]);
        }
        
        public void SetSlopeStatistic(double averageSlope, double maxSlope)
        {
            string[] partsAverageSlope = Units.FormatSlopeParts(averageSlope);
            string[] partsMaxSlope = Units.FormatSlopeParts(maxSlope);
            // Average and maximum are checked for NaN separately, so either one can show "N/A"
            // while the other shows a number.
            slopeStatistic.Set(slopeBackgroundImage, I18n.Training.Get("statisticsSlopeTitle"), double.IsNaN(averageSlope) ? "N/A" : partsAverageSlope[0], partsAverageSlope[1], StatisticView.BadgeSize.Normal, double.IsNaN(maxSlope) ? "N/A" : partsMaxSlope[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetPowerStatistics(double averagePower, double maxPower)
        {
            string[] partsAveragePower = Units.FormatPowerParts(averagePower);
            string[] partsMaxPower = Units.FormatPowerParts(maxPower);
            powerStatistic.Set(powerBackgroundImage, I18n.Training.Get("statisticsPowerTitle"), double.IsNaN(averagePower) ? "N/A" : partsAveragePower[0], partsAveragePower[1], StatisticView.BadgeSize.Normal, double.IsNaN(maxPower) ? "N/A" : partsMaxPower[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetTssIfStatistic(double tss, double intensity)
        {
            // TSS and IF have no units, so `null` hides the badge. Both are written with two
            // decimals in the current culture's number format.
            tssIfStatistic.Set(tssIfBackgroundImage, I18n.Training.Get("statisticsTssIfTitle"), double.IsNaN(tss) ? "N/A" : tss.ToString("0.00"), null, StatisticView.BadgeSize.Normal, double.IsNaN(intensity) ? "N/A" : intensity.ToString("0.00"), I18n.Training.Get("statisticsTssLabel"), I18n.Training.Get("statisticsIfLabel"));
        }

        public void SetSpeedStatistic(double averageSpeed, double maxSpeed, UnitSystem unitSystem)
        {
            string[] partsAverageSpeed = Units.FormatSpeedParts(averageSpeed, unitSystem);
            string[] partsMaxSpeed = Units.FormatSpeedParts(maxSpeed, unitSystem);
            // Speed units get the wide badge.
            speedStatistic.Set(speedBackgroundImage, I18n.Training.Get("statisticsSpeedTitle"), double.IsNaN(averageSpeed) ? "N/A" : partsAverageSpeed[0], partsAverageSpeed[1], StatisticView.BadgeSize.Wide, double.IsNaN(maxSpeed) ? "N/A" : partsMaxSpeed[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }

        public void SetEnergyStatistic(double joules)
        {
            string[] parts = Units.FormatEnergyParts(joules);
            energyStatistic.Set(energyBackgroundImage, I18n.Training.Get("statisticsEnergyTitle"), double.IsNaN(joules) ? "N/A" : parts[0], parts[1]);
        }

        public void SetHeartRateStatistic(double averageHeartRate, double maxHeartRate)
        {
            string[] partsAverageHeartRate = Units.FormatHeartRateParts(averageHeartRate);
            string[] partsMaxHeartRate = Units.FormatHeartRateParts(maxHeartRate);
            // Heart-rate units are upper-cased before they go into the wide badge.
            heartRateStatistic.Set(heartRateBackgroundImage, I18n.Training.Get("statisticsHeartRateTitle"), double.IsNaN(averageHeartRate) ? "N/A" : partsAverageHeartRate[0], partsAverageHeartRate[1].ToUpper(), StatisticView.BadgeSize.Wide, double.IsNaN(maxHeartRate) ? "N/A" : partsMaxHeartRate[0], I18n.Training.Get("statisticsAvgLabel"), I18n.Training.Get("statisticsMaxLabel"));
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The background is stretched over the whole view on every layout pass, so it follows
            // size changes.
            backgroundImage.Size = Size;
            backgroundImage.Position = Vector2.zero;
        }
    }
}
