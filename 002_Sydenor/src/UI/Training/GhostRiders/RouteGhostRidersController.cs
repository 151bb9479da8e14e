/*
 * Route-specific ghost controller that adds a separate set of tutorial ghosts alongside the
 * regular ones. Tutorial riders are created once, kept in their own list that GhostRidersCount
 * never touches, and steered in each Update after the regular ghosts. One of them can be switched
 * into drafting-tutorial mode, which keeps it 3 units ahead of the main rider.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Training.GhostRiders
{
    public class RouteGhostRidersController : GhostRidersController<Backend.Training.Riders.RouteRider>
    {
        /// <summary>
        /// Count changes never remove tutorial riders, because they live only in this list.
        /// </summary>
        private readonly List<Backend.Training.Riders.GhostRider> tutorialRiders = new();

        public RouteGhostRidersController(Backend.Training.RouteTraining training, bool allowsGhostRiders)
            : base(training, allowsGhostRiders)
        {
        }

        public override void Update()
        {
            base.Update();
            UpdateGhostRiders(tutorialRiders);
        }

        public void ToggleTutorialDraftingGhostRider()
        {
            // If any tutorial rider is in drafting mode, all are switched off; otherwise, only the
            // first one is switched on. Before AddTutorialRiders runs, nothing happens.
            if (tutorialRiders?.Exists(r => r.IsTutorialDraftingRider) == true)
            {
                tutorialRiders?.ForEach(r => r.IsTutorialDraftingRider = false);
                return;
            }
            var riderToMakeTutorial = tutorialRiders?.FirstOrDefault();
            if (riderToMakeTutorial != null)
            {
                riderToMakeTutorial.IsTutorialDraftingRider = true;
            }
        }

        public void AddTutorialRiders()
        {
            // Only one batch is ever added; later calls return early.
            if (tutorialRiders.Count > 0)
            {
                return;
            }
            var tutorialRidersToAdd = GhostRidersFactory.CreateTutorialRiders(MainRider.Ftp, MainRider.Weight, MainRider.Route,
                MainRider.RouteMaxSpeed, assetInstanceManager);
            var mainRiderSpeed = MainRider.Speed;
            for (int i = 0; i < tutorialRidersToAdd.Count; i++)
            {
                var rider = tutorialRidersToAdd[i];
                AddGhostRider(rider);
                tutorialRiders.Add(rider);
                // Each tutorial rider starts 15 units behind the main rider, but never below 0.
                rider.RouteDistance = Math.Max(MainRider.RouteDistance - 15, 0);
                // Speeds are staggered: rider i gets the main speed plus i + 1. For example, a
                // main speed of 9 with three riders gives 10, 11 and 12. If the main rider is
                // stopped, they all start at 0.
                rider.Speed = mainRiderSpeed > 0
                    ? mainRiderSpeed + (i + 1)
                    : 0;
            }
        }
    }
}
