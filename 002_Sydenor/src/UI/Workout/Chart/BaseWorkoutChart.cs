/*
 * Generic workout chart combining a plot, a power axis at the left, a duration or distance axis
 * underneath and an FTP indicator across the plot. Set stores the workout, weight and FTP and
 * flags the data as changed. The next LayoutChildren sizes the plot, asks the subclass's
 * GeneratePlot to draw it and report the peak wattage, and GenerateAxis builds both axes scaled to
 * that peak. Axes, plot and indicator are then positioned relative to each other, and the view's
 * height is fitted to its lowest child. Navigation registers one focusable element: the
 * indicator's set button, or else the whole chart.
 */
using System;
using System.Linq;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.UI.Common.Consts;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using static Sydenor.Backend.Utils.Units;
using Sydenor.Backend.Workout.Model;
using PeldaRia.Maths;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Chart
{
    public abstract class BaseWorkoutChart<PlotType> : UIView where PlotType : BaseWorkoutPlot
    {
        private bool dataChanged = true;

        protected UnitSystem unitSystem;

        protected WorkoutChartViewModel workoutData;

        protected float userWeight;
        protected int userFtp;

        protected AxisX axisX;
        protected AxisY axisY;
        protected PlotType plot;
        protected FtpIndicatorView indicatorView;

        public Action EditFtp;
        public Action<int> FtpChanged;

        protected UINavigation navigation;
        private Selectable wholeSelectable;
        protected Node ftpNode;

        /// <summary>
        /// Pairs of (longest duration in minutes, tick step in minutes), scanned in order for the
        /// first entry that covers the workout.
        /// </summary>
        private readonly (int, int)[] tickStepTimeIntervals =
        {
            (5, 1), (10, 2), (40, 5), (80, 10), (160, 20), (320, 30),
            (640, 60), (1280, 120), (2560, 240), (5120, 480),
            (35791394 /*= INT_MAX / 60*/, 960)
        };

        /// <summary>
        /// Pairs of (longest distance in metres, tick step in metres), used for metric distance
        /// workouts.
        /// </summary>
        private readonly (int, int)[] tickStepMetreIntervals =
        {
            (5, 1), (7, 2), (3, 5), (70, 10), (150, 20), (300, 50),
            (700, 100), (1500, 200), (3000, 500), (7000, 1000), (15000, 2000), (30000, 5000),
            (70000, 10000), (150000, 20000), (int.MaxValue, 50000)
        };

        //steps are given in feet and converted to metres
        private readonly (int, int)[] tickStepMileIntervals = new[]
        {
            (3, 3), (7, 6), (30, 30), (70, 60), (150, 160), (300, 300), (700, 600),
            (1500, 1600), (3000, 2640), (7000, 5280), (15000, 10560), (30000, 26400),
            (70000, 52800), (150000, 105600), (int.MaxValue, 264000)
        }.Select(x => (x.Item1, (int)UnitConverter.ConvertLength(x.Item2, Unit.Feet, Unit.Meter)))
            .ToArray();

        protected override void Initialize()
        {
            base.Initialize();

            LayoutChildrenMode = LayoutChildrenModeType.Width;

            axisX = Create<AxisX>(transform, "axisX");
            axisY = Create<AxisY>(transform, "axisY");
            plot = Create<PlotType>(transform, "plot");
            indicatorView = Create<FtpIndicatorView>(transform, "indicatorView");
            indicatorView.Height = 48;
            indicatorView.EditFtp = () => EditFtp?.Invoke();
            indicatorView.FtpChanged = ftp => FtpChanged?.Invoke(ftp);

            // Falls back to metric when no profile manager or user is available.
            unitSystem = IoC.Get<IUserProfileManager>()?.GetUser()?.UnitSystem ?? UnitSystem.Metric;

            // Focus target for navigation when the indicator offers no set button.
            wholeSelectable = this.AddComponent<Selectable>();
        }

        public virtual void Set(WorkoutChartViewModel workout, float weight, int ftp)
        {
            workoutData = workout;

            userWeight = weight;
            userFtp = ftp;
            dataChanged = true;
            indicatorView.Set(ftp);
            indicatorView.Active = !workout.IsFtpTest;
            // Must follow the Active change above, since GetSelectableButton returns null for an
            // inactive indicator; for an FTP test the whole chart becomes the selectable.
            wholeSelectable.enabled = indicatorView.GetSelectableButton() == null;
        }

        private void GenerateAxis(float maxWatts)
        {
            axisX.Clear();
            axisY.Clear();

            // Sets how close below the peak a 100 W label may sit before it is dropped.
            var wattsStep = workoutData.Duration / plot.Width * 24;

            var wattsMax = maxWatts.Ceil(100);

            // Labels every 100 W; the last pass, at or above the peak, is shown as the peak itself
            // at position 1. E.g. maxWatts 350 gives labels 100, 200, 300 and 350.
            for (var watts = 100; watts <= wattsMax; watts += 100)
            {
                if (watts < maxWatts && watts + wattsStep * 0.3f > maxWatts)
                {
                    continue;
                }

                var wattsToShow = watts < maxWatts ? watts : maxWatts;

                axisY.AddItem(WattsFormatter.Format(wattsToShow, UnitFormat.Style1), wattsToShow / maxWatts);
            }

            var xAxisTickWidth = workoutData.DurationType ==
                                 DurationContractType.Time
                ? 65
                : 100;

            // Duration covered by one label width (65 units for time, 100 for distance); e.g. 2700
            // s over a 900-unit plot is 3 per unit, so 195 s per label.
            var xAxisItemStep = workoutData.Duration / plot.Width * xAxisTickWidth;

            var tickStep = 0;
            if (workoutData.DurationType == DurationContractType.Time)
            {
                // Thresholds and steps are in minutes, hence the * 60; a 2700 s workout first fits
                // the 80 min (4800 s) entry, giving a 600 s step.
                tickStep = tickStepTimeIntervals.First(a => workoutData.Duration <= a.Item1 * 60).Item2 * 60;
            }
            else
            {
                if (unitSystem == UnitSystem.Metric)
                {
                    tickStep = tickStepMetreIntervals.First(a => workoutData.Duration <= a.Item1).Item2;
                }
                else
                {
                    tickStep = tickStepMileIntervals.First(a => workoutData.Duration <= a.Item1).Item2;
                }
            }

            var durationMax = workoutData.Duration.Ceil(tickStep);

            // Continuing the example: ticks at 0, 600, 1200, 1800 and 2400, then 3000 shown as
            // 2700 at the end. A tick closer than 1.5 label widths (292.5 s) before the end is
            // skipped, so its label does not collide with the final one.
            for (var duration = 0; duration <= durationMax; duration += tickStep)
            {
                if (duration < workoutData.Duration && duration + xAxisItemStep * 1.5f > workoutData.Duration)
                {
                    continue;
                }

                var durationToShow = duration < workoutData.Duration ? duration : workoutData.Duration;

                var label = workoutData.DurationType == DurationContractType.Distance
                    ? ((double)durationToShow).FormatDistance(unitSystem)
                    : TimeFormatter.Format(durationToShow, TimeFormat.Style16);

                axisX.AddItem(label, durationToShow / workoutData.Duration);
            }

            // Sizes the axis now that it is known whether any labels exist.
            axisX.TrimHeight();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var maxWatts = 0f;

            // 136 leaves room for the power labels at the left; 8 is the gap between the plot and
            // the X axis.
            var plotSize = new Vector2(Width - 136f -
                                       Measures.Workout.Chart.Insets.leftRight,
                Height - axisX.Height - 8 - Measures.Workout.Chart.Insets.topBottom);

            // Plot and axes are rebuilt only when the data changed or the plot size differs.
            if (dataChanged || plotSize != plot.Size)
            {
                plot.Size = plotSize;

                maxWatts = GeneratePlot((int)plot.Width, (int)plot.Height);

                GenerateAxis(maxWatts);
            }

            axisY.Position = new Vector2(Measures.Workout.Chart.Insets.left, Measures.Workout.Chart.Insets.top);

            // The plot's top is offset by LineInset so the top grid line, centred on a label,
            // meets the plot's top edge.
            plot.Position = new Vector2(
                Measures.Workout.Chart.Insets.left + 136f,
                axisY.Top + axisY.LineInset);

            axisX.Width = plot.Width;
            axisX.Position = new Vector2(plot.Left,
                plot.Bottom + 8f);

            // This height makes InnerHeight equal the plot height minus its upper inset, so Y
            // label positions line up with plot rows.
            axisY.Size = new Vector2(Width - Measures.Workout.Chart.Insets.leftRight,
                plot.Height - plot.Height * plot.GetUpperInset() + axisY.LineInset * 2);

            // Height follows content, so it must come after every child has been placed.
            Height = GetLowestItemBottom() + Measures.Workout.Chart.Insets.bottom;

            // Centres the indicator on the row where a label for userFtp would sit; e.g. FTP 250
            // with a 350 W peak lands about 29% of InnerHeight below the top.
            indicatorView.Position = new Vector2(32f,
                axisY.Top + axisY.LineInset + (axisY.Height - 2 * axisY.LineInset) * (1f - userFtp / maxWatts) -
                indicatorView.Height * 0.5f);
            indicatorView.Width = Width - Measures.Workout.Chart.Insets.right - 32f;
        }

        // Must return max wattage
        protected abstract float GeneratePlot(int width, int height);

        /// <summary>
        /// Registers the chart as one navigation node linked up and down to the neighbouring rects;
        /// the chosen selectable depends on the indicator's state at call time.
        /// </summary>
        public void Navigation(UINavigation nav, Node.NavBox surroundings)
        {
            ftpNode = nav.Add(indicatorView.GetSelectableButton()?.ButtonComponent ?? wholeSelectable);
            ftpNode.Up(surroundings.TopRect).Down(surroundings.BottomRect);

            navigation = nav;
        }
    }
}
