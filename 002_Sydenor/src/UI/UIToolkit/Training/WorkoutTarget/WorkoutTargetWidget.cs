/*
 * Every half second, decides whether to show a hint that tells the rider to raise or lower an
 * attribute, and sets the matching arrow icon and translated text. Each attribute is rated as too
 * low, too high or fine, and the ones that are not fine are sorted by priority. The first one
 * drives the display. OnTargetMissedAction gets that sorted list on every update, or an empty list
 * whenever the hint is hidden, so listeners can clear their state. SetTraining supplies the
 * training, and CanBeDisplayed can suppress the widget entirely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Device;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.Training.Extensions;
using Sydenor.UI.Workout.Training;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutTarget
{
	public class WorkoutTargetWidget : UitkTemplateScript, ITrainingScreenWidget
	{
		public bool CanBeDisplayed
		{
			get => canBeDisplayed;
			set
			{
				// An unchanged value returns early; a real change reruns the update at once
				// instead of waiting up to half a second for the next tick.
				if (canBeDisplayed == value) return;
				canBeDisplayed = value;
				SparseUpdate();
			}
		}
		public Action<List<UiSydenorAttribute>> OnTargetMissedAction { get; set; }

		private readonly VisualElement iconLess;
		private readonly VisualElement iconMore;
		private readonly Label label;
		private readonly AttributePriorityComparer comparer = new AttributePriorityComparer();
		
		public const float AllowedIntervalPowerDifference = 35f;
		private WorkoutTraining training;

		private const float CheckIndicatorsInTimeAfterStart = 2f;
		private bool canBeDisplayed = true;

		public WorkoutTargetWidget(VisualElement root) : base(root)
		{
			iconLess = root.AssertQ("IconLess");
			iconMore = root.AssertQ("IconMore");
			label = root.AssertQ<Label>("Label");

			RegisterUpdateFunc(SparseUpdate, TimeSpan.FromSeconds(0.5f));
		}

		private void SparseUpdate()
		{
			// Even when hidden, listeners get an empty list, which clears any earlier missed
			// state.
			if (training == null || !CanBeDisplayed)
			{
				SetDisplay(false);
                OnTargetMissedAction?.Invoke(new List<UiSydenorAttribute>());
                return;
			}
			
			var attributesState = new Dictionary<UiSydenorAttribute, AttributeIndicatorState>
			{
				{
					UiSydenorAttribute.Cadence,
					GetCadenceTargetState()
				},
				{
					UiSydenorAttribute.Power,
					AttributeIndicatorState.JustFine
				}
			};

			if (attributesState.Values.All(x => x == AttributeIndicatorState.JustFine))
			{
				SetDisplay(false);
				OnTargetMissedAction?.Invoke(new List<UiSydenorAttribute>());
				return;
			}
			
			SetDisplay(true);
			
			// The list is never empty here, because the check above returned when every attribute
			// was fine. That makes First safe. The comparer puts Power ahead of any other
			// attribute.
			var missedAttributes = attributesState.Where(x => x.Value != AttributeIndicatorState.JustFine)
                .Select(x => x.Key)
                .OrderBy(x => x, comparer).ToList();
			
			OnTargetMissedAction?.Invoke(missedAttributes);
			var attribute = missedAttributes.First();
			
			switch (attributesState[attribute])
			{
				case AttributeIndicatorState.TooLow:
					iconLess.style.display = DisplayStyle.Flex;
			        iconMore.style.display = DisplayStyle.None;
			        label.text = GetIncreaseText(attribute);
			        break;
				case AttributeIndicatorState.TooHigh:
					iconLess.style.display = DisplayStyle.None;
			        iconMore.style.display = DisplayStyle.Flex;
			        label.text = GetDecreaseText(attribute);
			        break;
				case AttributeIndicatorState.JustFine:
					break;
			}
		}

		public void SetTraining(WorkoutTraining trainingToSet)
		{
			training = trainingToSet;
		}



		/// <summary>
		/// Returns JustFine when there is no rider, workout or cadence reading, when the training
		/// isn't running, or when MovingTime is still below CheckIndicatorsInTimeAfterStart. It
		/// also returns JustFine when the current interval's secondary target isn't cadence.
		/// Example: with a min of 80 and a max of 95, a cadence of 100 gives TooHigh, 70 gives
		/// TooLow, and 80 or 95 gives JustFine, since both bounds are inclusive.
		/// </summary>
		private AttributeIndicatorState GetCadenceTargetState()
		{
			if (training?.MainRider == null || training.Workout == null) return AttributeIndicatorState.JustFine;

			if (!training.IsRunning) return AttributeIndicatorState.JustFine;
			if (training.MovingTime < CheckIndicatorsInTimeAfterStart) return AttributeIndicatorState.JustFine;
			var cadence = training.MainRider.GetCurrentValue(UiSydenorAttribute.Cadence, out var hasValue);
			// The interval is looked up by WorkoutTime, while the start delay above checks
			// MovingTime.
			var intervalValue = training.Workout.GetInterval(training.WorkoutTime);
			if (!hasValue || intervalValue.SecondaryType != SegmentType.Cadence)
				return AttributeIndicatorState.JustFine;
			if (cadence > intervalValue.SecondaryMax) return AttributeIndicatorState.TooHigh;
			return cadence < intervalValue.SecondaryMin ? AttributeIndicatorState.TooLow : AttributeIndicatorState.JustFine;
		}

		/// <summary>
		/// Only Cadence and Power have texts; any other attribute throws.
		/// </summary>
		private static string GetIncreaseText(UiSydenorAttribute attribute)
		{
			return attribute switch
			{
				UiSydenorAttribute.Cadence => Backend.Translation.I18n.Workout.Get("WorkoutTrainingCadenceUp"),
				UiSydenorAttribute.Power => Backend.Translation.I18n.Workout.Get("WorkoutTrainingPowerUp"),
				_ => throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null)
			};
		}
		
		private static string GetDecreaseText(UiSydenorAttribute attribute)
		{
			return attribute switch
			{
				UiSydenorAttribute.Cadence => Backend.Translation.I18n.Workout.Get("WorkoutTrainingCadenceDown"),
				UiSydenorAttribute.Power => Backend.Translation.I18n.Workout.Get("WorkoutTrainingPowerDown"),
				_ => throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null)
			};
		}
		
		private class AttributePriorityComparer : IComparer<UiSydenorAttribute>
		{
			/// <summary>
			/// Power sorts before every other attribute, and the rest follow enum order. For
			/// example, [Cadence, Power] sorts to [Power, Cadence].
			/// </summary>
			public int Compare(UiSydenorAttribute x, UiSydenorAttribute y)
		    {
		        if (x == y) return 0;
		        // power first
		        if (x == UiSydenorAttribute.Power) return -1;
		        if (y == UiSydenorAttribute.Power) return 1;
		        // others
		        return x.CompareTo(y);
		    }
		}
	}
}
