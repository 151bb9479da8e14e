/*
 * Shows the main rider's distance, climb and descent for a slope-control training, refreshing the
 * three labels every 100 ms once Init has registered the update. SetTraining shows the widget when
 * it gets a training and hides it on null, and it caches the training's MainRider for the update
 * to read.
 */
using System;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Workout.ControlWorkout;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.Training.Extensions;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutProgress
{
	public class SlopeControlWorkoutProgressWidget : UitkTemplateScript, ITrainingScreenWidget
	{
		private FreeRideRider mainRider;
		private readonly Label distanceCompleteLabel;
		private readonly Label climbCompleteLabel;
		private readonly Label descentCompleteLabel;

		public SlopeControlWorkoutProgressWidget(VisualElement root) : base(root)
		{
			var progressContainer = root.AssertQ("ProgressInfo");
			distanceCompleteLabel = progressContainer.AssertQ<Label>("DistanceCompleteLabel");
			climbCompleteLabel = progressContainer.AssertQ<Label>("ClimbCompleteLabel");
			descentCompleteLabel = progressContainer.AssertQ<Label>("DescentCompleteLabel");
		}

		public void Init()
		{
			RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(100));
		}
		
		public void SetTraining(SlopeControlWorkoutTraining newTraining)
		{
			SetDisplay(newTraining != null);
			// A null training also clears the cached rider, so SparseUpdate stops writing the
			// labels.
			mainRider = newTraining?.MainRider;
		}
		
		private void SparseUpdate()
		{
			if (mainRider == null) return;
			var distance = (float)mainRider.ActivityDistance;
			distanceCompleteLabel.text = Units.FormatDistance(distance, UnitSystem);
			// Descent goes through the same climb formatter as climb, so both use the same units.
			climbCompleteLabel.text = Units.FormatClimb(mainRider.Climb, UnitSystem);
			descentCompleteLabel.text = Units.FormatClimb(mainRider.Descend, UnitSystem);
		}
		
	
	}
}
