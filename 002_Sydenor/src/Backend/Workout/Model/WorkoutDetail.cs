using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Workout.Model
{
    public class WorkoutDetail : WorkoutOverview
    {
        /// <summary>
        /// Created by.
        /// </summary>
        public CreatedByContractData CreatedBy { get; }

        /// <summary>
        /// Intensity factor
        /// </summary>
        public double IntensityFactor { get; }

        /// <summary>
        /// Access specification.
        /// </summary>
        public WorkoutAccess Access { get; }

        /// <summary>
        /// Collection of workout instructions.
        /// </summary>
        public IReadOnlyList<WorkoutInstruction> Instructions { get; }
        
        /// <summary>
        /// Textual description of the instruction - introduction of the workout
        /// </summary>
        public string Description { get; }
        
        /// <summary>
        /// Collection of tag slugs identifying to which collections this workout belongs.
        /// </summary>
        public IReadOnlyList<string> Collections { get; }

        /// <summary>
        /// Flag indicating if is workout favourite.
        /// </summary>
        public bool IsFavourite { get; }

        /// <summary>
        /// Flag indicating if route can be changed.
        /// </summary>
        public bool RouteCanBeChanged { get; }

        /// <summary>
        /// Recommended route detail.
        /// </summary>
        public RouteDetail RecommendedRouteDetail { get; }

        /// <summary>
        /// Whether the workout's segment durations count seconds or metres.
        /// </summary>
        public DurationContractType DurationType { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="container">Contract data.</param>
        /// <param name="isFavourite">Flag indicated if the workout is in favourites.</param>
        /// <param name="geometry">Geometry of the workout, if contract data contains only geometry URL.</param>
        public WorkoutDetail(WorkoutDetailContractData container, bool isFavourite, RouteGeometryVideoPointsData geometry = null) : base(container)
        {
            // Throws only after the base constructor has run, and the base constructor already
            // throws for null.
            if (container == null)
            {
                throw new ArgumentNullException(
                    nameof(container),
                    "WorkoutDetail cannot be created because container is null."
                );
            }

            CreatedBy = container.CreatedBy;
            IntensityFactor = container.IntensityFactor;
            Access = (WorkoutAccess)container.Access;

            // When the contract has no recommended route, the shared default route is used
            // instead, so this property is never null after construction.
            RecommendedRouteDetail = container.RecommendedRouteDetail != null
                ? new RouteDetail(container.RecommendedRouteDetail, geometry)
                : Route.DefaultRoute.WorkoutDefaultRecommendedRoute;

            // Instructions stays null when the contract has none; the copy constructor keeps that
            // null rather than turning it into an empty list.
            Instructions = container.Instructions?.Select(i => new WorkoutInstruction(i)).ToList();
            Description = container.Description;
            // The collection list is shared by reference with the contract, not copied.
            Collections = container.Collections;
            IsFavourite = isFavourite;
            RouteCanBeChanged = container.RouteCanBeChanged;
            DurationType = container.DurationType;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="source">Source object.</param>
        private WorkoutDetail(WorkoutDetail source) : base(source)
        {
            CreatedBy = source.CreatedBy;
            IntensityFactor = source.IntensityFactor;
            Access = source.Access;
            // Instructions are copied one by one, but the route detail, creator, access and
            // collections below are shared with the source.
            Instructions = source.Instructions != null
                ? new List<WorkoutInstruction>(source.Instructions.Select(i => i.DeepCopy()))
                : null;
            RecommendedRouteDetail = source.RecommendedRouteDetail;
            RouteCanBeChanged = source.RouteCanBeChanged;
            Description = source.Description;
            Collections = source.Collections;
            IsFavourite = source.IsFavourite;
            DurationType = source.DurationType;
        }

        /// <summary>
        /// This copy is deep only for instructions and intervals; every other reference-typed
        /// member is shared with the original.
        /// </summary>
        public WorkoutDetail DeepCopy()
        {
            return new WorkoutDetail(this);
        }

        /// <summary>
        /// Saving the new FTP is offered after an FTP test of this workout that was completed.
        /// </summary>
        public bool ShouldShowSaveFtpResult(ActivitySummaryFtpTestViewModel ftpTestResult) =>
            IsFtpTest && ftpTestResult?.IsCompleted == true;
    }
}
