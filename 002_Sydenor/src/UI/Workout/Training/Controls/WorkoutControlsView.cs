/*
 * Vertical column of the five workout control buttons: increase resistance, reset, decrease, skip
 * interval and pause. Initialize builds them, LayoutChildren stacks them top to bottom with
 * 24-unit gaps, and TrimSize sizes the column to fit.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.Controls
{
    public class WorkoutControlsView : UIRect
    {
        private const float Spacing = 24.0f;
        private const float ViewWidth = 64.0f;
        public WorkoutControlButton IncreaseResistanceButton { get; private set; }
        public WorkoutControlButton ResetResistanceButton { get; private set; }
        public WorkoutControlButton DecreaseResistanceButton { get; private set; }
        public WorkoutControlButton SkipIntervalButton { get; private set; }
        public WorkoutControlButton PauseTrainingButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            IncreaseResistanceButton = WorkoutControlButtonFactory.CreateIncreaseResistance(transform);
            ResetResistanceButton = WorkoutControlButtonFactory.CreateResetResistance(transform);
            DecreaseResistanceButton = WorkoutControlButtonFactory.CreateDecreaseResistance(transform);
            SkipIntervalButton = WorkoutControlButtonFactory.CreateSkipInterval(transform);
            PauseTrainingButton = WorkoutControlButtonFactory.CreatePause(transform);
        }

        public void TrimSize()
        {
            Width = ViewWidth;
            // Counts every child of the transform as a square ViewWidth tall. With the five
            // buttons this is 5 × 64 + 4 × 24 = 416, and any other child added under this view
            // changes the result.
            Height = transform.childCount * ViewWidth + (transform.childCount - 1) * Spacing;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each button's Top is taken from the previous button's Bottom, so this sequence sets
            // the top-to-bottom order.
            IncreaseResistanceButton.Position = Vector2.zero;
            ResetResistanceButton.Top = IncreaseResistanceButton.Bottom + Spacing;
            DecreaseResistanceButton.Top = ResetResistanceButton.Bottom + Spacing;
            SkipIntervalButton.Top = DecreaseResistanceButton.Bottom + Spacing;
            PauseTrainingButton.Top = SkipIntervalButton.Bottom + Spacing;
        }
    }
}
