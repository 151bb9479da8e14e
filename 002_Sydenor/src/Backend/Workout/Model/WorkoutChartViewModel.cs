using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.Workout;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.Common.Model;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Api;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Workout.Model
{
    /// <summary>
    /// View model containing workout chart information for rendering graphs without navigation elements.
    /// </summary>
    public class WorkoutChartViewModel : IContentData
    {
        /// <summary>
        /// Id of the workout.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Route id.
        /// </summary>
        public int RouteId { get; }

        /// <summary>
        /// Flag indicating if route can be changed.
        /// </summary>
        public bool RouteCanBeChanged { get; }

        /// <summary>
        /// Flag indicating if the workout is an FTP test.
        /// </summary>
        public bool IsFtpTest { get; }

        /// <summary>
        /// User FTP value.
        /// </summary>
        public int UserFtp { get; }

        /// <summary>
        /// User weight value.
        /// </summary>
        public float UserWeight { get; }

        /// <summary>
        /// Workout total duration.
        /// </summary>
        public float Duration { get; }

        /// <summary>
        /// Whether Duration counts seconds or metres.
        /// </summary>
        public ArApp.Bff.Model.Response.DurationContractType DurationType { get; }

        /// <summary>
        /// Collection of workout segments.
        /// </summary>
        public IReadOnlyList<WorkoutSegment> Segments { get; }

        /// <summary>
        /// Collection of route geometry points.
        /// </summary>
        public IReadOnlyList<RouteGeometryPointData> RouteGeometry { get; }

        /// <summary>
        /// Total ascended meters of the route.
        /// </summary>
        public int RouteAscendedMeters { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="data">Contract data.</param>
        public WorkoutChartViewModel(WorkoutChartViewModelContractData data)
        {
            // Every property is read-only and set only here, so a null contract has to be rejected
            // before any of them is assigned.
            if (data == null)
                throw new System.ArgumentNullException(nameof(data), "Contract data cannot be null.");

            Id = data.Id;
            RouteId = data.RouteId;
            RouteCanBeChanged = data.RouteCanBeChanged;
            IsFtpTest = data.IsFtpTest;
            UserFtp = data.UserFtp;
            // Weight and duration arrive in a wider numeric type and are narrowed to float here,
            // which can drop precision on large values.
            UserWeight = (float)data.UserWeight;
            Duration = (float)data.Duration;
            DurationType = data.DurationType;
            
            // Segments stays null when the contract has none, so callers must null-check it rather
            // than expect an empty list.
            Segments = data.Segments?.Select(s => new WorkoutSegment(s)).ToList();
            RouteGeometry = data.RouteGeometry.ToRouteGeometryPointData();
            
            // The cast to int truncates toward zero, so 12.9 ascended meters becomes 12.
            RouteAscendedMeters = (int)data.RouteAscendedMeters;
        }
    }
}
