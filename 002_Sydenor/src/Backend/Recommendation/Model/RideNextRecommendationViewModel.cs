/*
 * Builds the read-only view model for a "ride next" recommendation from its contract data. It
 * converts the progress, the recommended items and the mode into app-side types. The route and
 * training-modified fields stay at their defaults until SetTrainingInfo is called with the
 * training the user rode.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using System.Linq;

namespace Sydenor.Backend.Recommendation.Model
{
    public class RideNextRecommendationViewModel
    {
        public string Title { get; }
        public string IconUrl { get; }
        public ProgressData ProgressContract { get; }
        public List<BaseTileViewModel> RecommendedItems { get; }
        public RideNextMode RideNextMode { get; }
        public RouteOverview CurrentRoute { get; private set; }
        public bool CurrentRouteCompletedBefore { get; }
        public bool WasTrainingModified { get; private set; }

        public RideNextRecommendationViewModel(RideNextRecommendationContractData container)
        {
            Title = container.Title;
            IconUrl = container.IconUrl;

            // A missing progress contract stays null instead of throwing inside ProgressData.
            ProgressContract = container.ProgressContract == null
                ? null
                : new ProgressData(container.ProgressContract);

            // Each contract item is converted with ToContentData. OfType drops results that are
            // null or not tiles, and a null item list becomes an empty list.
            RecommendedItems = container.RecommendedItems?
                .Select(con => con.ToContentData())
                .OfType<BaseTileViewModel>()
                .ToList() ?? new List<BaseTileViewModel>();

            // Only Default and Challenge are mapped. Any other contract value throws, so the view
            // model is not created.
            RideNextMode = container.RideNextMode switch
            {
                RideNextModeContractData.Default => RideNextMode.Ride,
                RideNextModeContractData.Challenge => RideNextMode.Challenge,
                _ => throw new ArgumentException("Unknown ride next mode.", nameof(RideNextMode))
            };

            CurrentRouteCompletedBefore = container.CurrentRouteCompletedBefore;
        }

        /// <summary>
        /// Must run after construction for CurrentRoute and WasTrainingModified to hold values.
        /// Otherwise they stay null and false.
        /// </summary>
        public void SetTrainingInfo(RouteTraining training)
        {
            if (training?.RouteData == null)
            {
                throw new ArgumentNullException(nameof(training),
                    "Training cannot be null or have null route data.");
            }

            CurrentRoute = training.RouteData.RouteOverview;
            WasTrainingModified = training.HasAnyModifications;
        }
    }
}
