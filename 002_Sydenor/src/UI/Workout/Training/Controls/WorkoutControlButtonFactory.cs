/*
 * Static helpers that build the in-workout control buttons. Each public method loads its icon
 * sprite from Resources and a localized tooltip from the workout string table, then hands both to
 * Create, which adds a new button under the given parent. The class holds no state, so the methods
 * can be called in any order and any number of times.
 */
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Controls
{
    public class WorkoutControlButtonFactory
    {
        private const string IncreaseResistanceIcon = "Images/Workouts/Icons/icon-plus";
        private const string DecreaseResistanceIcon = "Images/Workouts/Icons/icon-minus";
        private const string ResetResistanceIcon = "Images/Workouts/Icons/icon-reset";
        private const string SkipIntervalIcon = "Images/Workouts/Icons/icon-skip";
        private const string PauseIcon = "Images/Workouts/Icons/icon-pause";

        /// <summary>
        /// Creates the button with no object name, then assigns the icon and tooltip.
        /// Resources.Load returns null when no sprite exists at the path, and that null is passed
        /// on as the icon.
        /// </summary>
        private static WorkoutControlButton Create(Transform parent, Sprite icon, string tooltipText)
        {
            var button = UIRect.Create<WorkoutControlButton>(parent, null);
            button.SetIcon(icon);
            button.SetTooltipText(tooltipText);

            return button;
        }

        /// <summary>
        /// The icon is loaded on each call rather than cached, so every button built gets the
        /// sprite fresh from Resources.
        /// </summary>
        public static WorkoutControlButton CreateIncreaseResistance(Transform parent)
        {
            var icon = Resources.Load<Sprite>(IncreaseResistanceIcon);
            var tooltip = I18n.Workout.Get("increaseResistance");

            return Create(parent, icon, tooltip);
        }

        public static WorkoutControlButton CreateDecreaseResistance(Transform parent)
        {
            var icon = Resources.Load<Sprite>(DecreaseResistanceIcon);
            var tooltip = I18n.Workout.Get("decreaseResistance");

            return Create(parent, icon, tooltip);
        }

        public static WorkoutControlButton CreateResetResistance(Transform parent)
        {
            var icon = Resources.Load<Sprite>(ResetResistanceIcon);
            var tooltip = I18n.Workout.Get("resetResistance");

            return Create(parent, icon, tooltip);
        }

        public static WorkoutControlButton CreateSkipInterval(Transform parent)
        {
            var icon = Resources.Load<Sprite>(SkipIntervalIcon);
            var tooltip = I18n.Workout.Get("skipInterval");

            return Create(parent, icon, tooltip);
        }

        public static WorkoutControlButton CreatePause(Transform parent)
        {
            var icon = Resources.Load<Sprite>(PauseIcon);
            var tooltip = I18n.Workout.Get("pauseTraining");

            return Create(parent, icon, tooltip);
        }
    }
}
