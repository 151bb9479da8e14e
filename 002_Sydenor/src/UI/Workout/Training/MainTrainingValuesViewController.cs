/*
 * Once per second, reads the rider's current values for the five main attributes and pushes them
 * into the MainTrainingValuesView on the same object, formatted in the current user's unit system.
 * It also decides whether distance is shown: distance is hidden when the rider is a WorkoutRider
 * whose workout duration type is DISTANCE.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.User;
using Sydenor.UI.Device;
using Sydenor.UI.Training.Extensions;
using Sydenor.UI.Workout.Training;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    public class MainTrainingValuesViewController : ViewController
    {
        private static readonly TimeSpan UpdateInterval = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Read by the view's ShowAttributeValue, so a distance cell is never created in a
        /// distance-based workout.
        /// </summary>
        public bool ShowDistance => !IsDistanceWorkout;

        private MainTrainingValuesView view;
        private TimeSpan lastUpdate;
        private IUserProfileManager userProfileManager;

        public Backend.Training.Riders.SydenorRider SydenorRider
        {
            get;
            set;
        }

        #region Override methods

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<MainTrainingValuesView>();
            userProfileManager = IoC.Get<IUserProfileManager>();
        }

        /// <summary>
        /// Runs each frame but does nothing until SydenorRider is assigned. After that it refreshes
        /// only when at least UpdateInterval has passed since lastUpdate.
        /// </summary>
        private void Update()
        {
            if(SydenorRider == null) return;
            var lastUpdateInterval = Clock.SecondsSince(lastUpdate);
            if (lastUpdateInterval < UpdateInterval.TotalSeconds) return;
            UpdateValue(UiSydenorAttribute.Power);
            UpdateValue(UiSydenorAttribute.Cadence);
            UpdateValue(UiSydenorAttribute.HeartRate);
            UpdateValue(UiSydenorAttribute.Speed);
            UpdateValue(UiSydenorAttribute.Distance);
            lastUpdate = Clock.Now;
        }
        #endregion

        private void UpdateValue(UiSydenorAttribute attribute)
        {
            // When the rider reports no value, the view is not called, so that attribute's cell is
            // neither created nor changed.
            var value = SydenorRider.GetCurrentValue(attribute, out var hasValue);
            if (hasValue)
            {
                view.UpdateValue(attribute, value, userProfileManager.GetUser().UnitSystem);
            }
        }

        private bool IsDistanceWorkout => SydenorRider is WorkoutRider workoutRider && workoutRider.Workout.DurationType == ArApp.Bff.Model.Response.DurationContractType.DISTANCE;
    }

}
