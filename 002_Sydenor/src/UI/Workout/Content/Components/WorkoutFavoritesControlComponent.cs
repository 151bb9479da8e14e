/*
 * Tracks whether a workout is a favourite for one button and flips that state on click. SetWorkout
 * seeds the state from the view model. Clicked toggles it at once, then asks the workout manager
 * to add or remove the workout. A caller polls UpdateButtonStateIfChanged to learn when to redraw.
 * The isFavorite and changed flags are shared between the click and the poll, and a failed backend
 * call restores both.
 */
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Sys.RemoteAnalytics;

namespace Sydenor.UI.Workout.Content.Components {
    public class WorkoutFavoritesControlComponent : MonoBehaviourWithLog {
        private const string FavoriteInteraction = "favorite";
        private WorkoutButtonsViewModel workout;

        private bool isFavorite;
        private bool changed;
        private IWorkoutManager workoutManager;
        private IUiAnalyticsManager uiAnalyticsManager;

        private void Awake() {
            workoutManager = IoC.Get<IWorkoutManager>();
            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
        }

        public void SetWorkout(WorkoutButtonsViewModel workoutToSet) {
            workout = workoutToSet;
            isFavorite = workoutToSet.IsFavourite;
        }

        public async Task Clicked() {
            // The reported value is the state being switched to, so a workout that is not yet a
            // favourite sends "on".
            uiAnalyticsManager.SendInteraction<WorkoutFavoritesControlComponent>(this, FavoriteInteraction, isFavorite ? "off" : "on");
            
            // Both flags are saved for rollback. For example, false/false becomes true/true before
            // Add is awaited, and an exception sets them back to false/false.
            var currentFavouriteState = isFavorite;
            var initialChangedState = changed;
            isFavorite = !isFavorite;
            changed = true;
            
            try {
                if (!currentFavouriteState) await workoutManager.AddWorkoutToFavouriteCollection(workout.Id);
                else await workoutManager.RemoveWorkoutFromFavouriteCollection(workout.Id);
            }
            catch (Exception e) {
                log.Warn($"Failed to change workout favourite state: {e}");
                isFavorite = currentFavouriteState;
                changed = initialChangedState;
            }
        }

        /// <summary>
        /// The out value is always the current state. It returns true only once per change because
        /// it clears the flag, and it returns false before SetWorkout has been called.
        /// </summary>
        public bool UpdateButtonStateIfChanged(out bool isFavorite) {
            isFavorite = this.isFavorite;
            if (workout == null) {
                return false;
            }

            if (!changed) {
                return false;
            }

            changed = false;
            return true;  
        }
    }
}
