/*
 * Pairs a collection's workouts with its collection metadata, both built from one backend
 * contract. A null contract throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Workout.WorkoutCollection.Model
{
    public class WorkoutCollectionDetail
    {
        public IReadOnlyList<WorkoutOverview> Workouts { get; }

        public WorkoutCollection WorkoutCollection { get; }

        public WorkoutCollectionDetail(WorkoutCollectionDetailContractData? container)
        {
            if(container is null)
                throw new ArgumentNullException("WorkoutCollectionDetail cannot be created because container is null.");

            // If the contract has no workout list, Workouts stays null rather than becoming empty.
            Workouts = container.Workouts?.Select(w => new WorkoutOverview(w)).ToList();
            // A missing nested collection contract makes the WorkoutCollection constructor throw.
            WorkoutCollection = new WorkoutCollection(container.WorkoutCollection);
        }
    }
}
