/*
 * Builds one route and one workout on first access and keeps them for all later reads. The route
 * geometry is sampled from a formula, while its totals and slope are fixed values. The workout is
 * built from segments whose power targets are percentages of FTP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Workout.Model;
using BffWorkoutSegment = ArApp.Bff.Model.Response.WorkoutSegment;
using RouteThumbnails = ArApp.Bff.Model.Response.RouteThumbnails;

namespace Sydenor.UI.UIToolkit.Training.Customization
{
    /// <summary>
    /// Sample ride data for the widgets of a customization preview, which has no ride behind it: a
    /// 10 km route over two hills and a 40-minute workout (warm-up, three threshold intervals with
    /// recoveries, a ramp and a cool-down, in % of FTP).
    /// </summary>
    public static class CustomizationMockDataStore
    {
        /// <summary>
        /// Route length in metres, which sets both the geometry spacing and the stated distance.
        /// </summary>
        private const double RouteLength = 10000;

        private static RouteDetail route;
        private static WorkoutDetail workout;

        /// <summary>
        /// Built lazily on first read and then reused; the ??= means the build runs again only
        /// while the field is null.
        /// </summary>
        public static RouteDetail Route => route ??= CreateRoute();
        public static WorkoutDetail Workout => workout ??= CreateWorkout();

        private static RouteDetail CreateRoute()
        {
            // 201 points give 200 steps of 50 m, from 0 to 10000 m. Altitude is a sine of 40 m
            // amplitude around 100 m with two full periods, which gives the two hills, plus 0.2 m
            // per point. For example, i = 25 gives 100 + 40·sin(π/2) + 5 = 145 m.
            var geometry = Enumerable.Range(0, 201)
                .Select(i => new RouteGeometryPointData
                {
                    Distance = i * RouteLength / 200,
                    Altitude = 100 + 40 * Math.Sin(i / 200d * 4 * Math.PI) + i * 0.2
                })
                .ToArray();
            // Ascent and slope figures are fixed here and are not computed from the geometry
            // above.
            var contract = new RouteDetailContractData
            {
                Name = "Preview",
                DistanceMeters = RouteLength,
                AscendedMeters = 160,
                IsOfficialContent = true,
                Thumbnails = new RouteThumbnails(),
                CreatedBy = new CreatedByContractData { UserName = "OFFICIAL" },
                StartLocation = new RouteLocationContractData(),
                SupportedOptions = new RouteSupportedOptionsContractData(),
                Slope = new RouteSlopeContractData { AvgPercent = 1.6, MaxPercent = 5 },
                Splits = new List<RouteSplitContractData>(),
                VideoSet = new List<RouteVideoSetContractData>(),
                IsVideoRoute = false
            };
            return new RouteDetail(contract, new RouteGeometryVideoPointsData { Geometry = geometry });
        }

        private static WorkoutDetail CreateWorkout()
        {
            // Durations are in seconds and add up to 2400, which is 40 minutes. A Constant segment
            // passes one FTP percentage; a Ramp passes a start and an end.
            var intervals = new List<BffWorkoutSegment>
            {
                Interval(600, IntervalType.Ramp, PhaseType.Warmup, 50, 75),
                Interval(300, IntervalType.Constant, PhaseType.Training, 95),
                Interval(180, IntervalType.Constant, PhaseType.Training, 55),
                Interval(300, IntervalType.Constant, PhaseType.Training, 100),
                Interval(180, IntervalType.Constant, PhaseType.Training, 55),
                Interval(300, IntervalType.Constant, PhaseType.Training, 105),
                Interval(240, IntervalType.Ramp, PhaseType.Training, 60, 110),
                Interval(300, IntervalType.Ramp, PhaseType.Cooldown, 65, 45)
            };
            // Intervals and Segments share the same list, so both describe the same 40 minutes.
            var contract = new WorkoutDetailContractData
            {
                Name = "Preview",
                WorkoutType = ArApp.Bff.Model.Response.WorkoutType.STANDARD,
                Duration = intervals.Sum(i => i.Duration),
                Intervals = intervals,
                Segments = intervals
            };
            return new WorkoutDetail(contract, false);
        }

        /// <summary>
        /// A NaN end marks a constant segment, where value, start and end all equal start. For a
        /// ramp the value is the midpoint: 50 to 75 gives 62.5.
        /// </summary>
        private static BffWorkoutSegment Interval(float duration, IntervalType type, PhaseType phase, float start, float end = float.NaN) =>
            new()
            {
                Duration = duration,
                PrimaryIntervalType = (int)type,
                PrimaryPhaseType = (int)phase,
                PrimaryType = ArApp.Bff.Model.Response.SegmentType.Ftp,
                PrimaryValue = float.IsNaN(end) ? start : (start + end) / 2,
                PrimaryStart = start,
                PrimaryEnd = float.IsNaN(end) ? start : end
            };
    }
}
