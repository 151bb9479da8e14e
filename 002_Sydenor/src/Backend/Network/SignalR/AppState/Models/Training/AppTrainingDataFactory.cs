/*
 * Converts a running training into the AppTrainingData sent to the companion app. Each public
 * overload picks the data object and the time source for its training kind. It then hands off to
 * Fill, which copies time, route distance, the mapped sensor values and an optional rider list.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Training
{
    /// <summary>
    /// Builds the ride data of each training kind. Values are read from the main rider for the
    /// attributes of the mapper that it supports, under the mapper's names.
    /// </summary>
    public class AppTrainingDataFactory
    {
        /// <summary>
        /// Two attributes mapped to the same name write the same key, so the one enumerated later
        /// wins.
        /// </summary>
        private readonly IReadOnlyDictionary<SydenorAttribute, string> sensorDataMapper;

        public AppTrainingDataFactory(IReadOnlyDictionary<SydenorAttribute, string> sensorDataMapper)
        {
            this.sensorDataMapper = sensorDataMapper;
        }

        public AppTrainingData CreateRideData(RouteTraining training, IReadOnlyList<IRouteRider> sortedRiders) =>
            Fill(new AppTrainingData(), training.MainRider, sortedRiders, training.Time);

        public AppTrainingData CreateRideData(WorkoutTraining training) =>
            Fill(new AppTrainingData(), training.MainRider, null, training.Time);

        /// <summary>
        /// A free-style workout also sends the power target the user set.
        /// </summary>
        public AppTrainingData CreateRideData(FreeRideTraining training) =>
            Fill(training is Backend.Training.FreeStyleWorkout.FreeStyleWorkoutTraining ? new AppTrainingFreeWorkoutData { TargetValue = training.TargetPower } : new AppTrainingData(),
                training.MainRider, null, training.Time);

        /// <summary>
        /// Returns null instead of throwing when there is no main rider; the time comes from the
        /// rider itself rather than from a training.
        /// </summary>
        public AppTrainingData CreateRideData(IRouteRider mainRider, IReadOnlyList<IRouteRider> sortedRiders) =>
            mainRider == null ? null : Fill(new AppTrainingData(), mainRider, sortedRiders, mainRider.TrainingTime);

        /// <summary>
        /// mainRider must not be null, because its distance is read first. sortedRiders may be
        /// null, and then Riders stays null rather than empty.
        /// </summary>
        private AppTrainingData Fill(AppTrainingData data, IRouteRider mainRider, IReadOnlyList<IRouteRider> sortedRiders, double time)
        {
            data.Time = time;
            data.Distance = mainRider.RouteDistance;
            foreach (var (attribute, name) in sensorDataMapper)
            {
                // Only a SydenorRider is asked whether it supports the attribute; any other rider
                // is queried for every mapped attribute.
                if (mainRider is SydenorRider rider && !rider.SupportAttribute(attribute))
                    continue;
                var value = mainRider.GetCurrentValue(attribute);
                // NaN marks a missing reading, so that key is left out of Values instead of being
                // sent.
                if (!double.IsNaN(value))
                    data.Values[name] = value;
            }

            // Keeps the given order and drops null entries and riders hidden from lists. The main
            // rider is flagged by reference identity, so an equal but different object is not
            // marked.
            data.Riders = sortedRiders?.Where(r => r != null && !r.HiddenInRiderListViews).Select(r => new AppTrainingRiderData
            {
                Id = r.Id,
                FirebaseUid = r.FirebaseUid,
                Name = r.NameShort,
                Distance = r.RouteDistance,
                IsMain = ReferenceEquals(r, mainRider)
            }).ToList();
            return data;
        }
    }
}
