/*
 * Shows the rear gear as a 1-based number and, while the widget is displayed, animates a shift.
 * SetAnimated writes the new gear into the higher or lower label and adds a shift-up or shift-down
 * class to the widget root. When the style transition ends, the handler copies that label into the
 * current one and removes the class. The labels and the class state are shared between SetAnimated
 * and the transition-end handler, so the handler relies on SetAnimated having run first. SetGear
 * is the direct, unanimated path.
 */
using Sydenor.Backend.Device.Shifting;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Shifting
{
	/// <summary>
	/// Manage only OneGear XML template.
	/// </summary>
	public class OneGearShiftingView : Sydenor.UI.UIToolkit.Common.Elements.Utils.UitkTemplateScript
	{
		private const string ShiftDown = "shift-down";
		private const string ShiftUp = "shift-up";

		private readonly UnityEngine.UIElements.Label currentGearLabel;
		private readonly UnityEngine.UIElements.Label higherGearLabel;
		private readonly UnityEngine.UIElements.Label lowerGearLabel;

		private readonly UnityEngine.UIElements.VisualElement widgetRoot;

		public OneGearShiftingView(UnityEngine.UIElements.VisualElement root, UnityEngine.UIElements.VisualElement widgetRootToSet) : base(root)
		{
			widgetRoot = widgetRootToSet;

			var gearRoot = root.AssertQ("OneGearBox");

			currentGearLabel = gearRoot.AssertQ<Label>("GearCurrent");
			higherGearLabel = gearRoot.AssertQ<Label>("GearHigher");
			lowerGearLabel = gearRoot.AssertQ<Label>("GearLower");
		}

		/// <summary>
		/// Sets the current label immediately with no animation; a null gear leaves the previous
		/// text in place.
		/// </summary>
		public void SetGear(GearIndicator newGear)
		{
			if (newGear == null)
				return;

			currentGearLabel.text = GearText(newGear.RearGearIndex);
		}

		/// <summary>
		/// Equal indices take the downshift branch, because only a strictly greater new index
		/// selects the shift-up path.
		/// </summary>
		public void SetAnimated(GearIndicator newGear, GearIndicator oldGear)
		{
			if (newGear == null || oldGear == null)
				return;

			// A hidden widget skips the animation and updates the current label directly.
			if (!GetDisplay())
			{
				SetGear(newGear);
				return;
			}

			var shiftingUp = newGear.RearGearIndex > oldGear.RearGearIndex;

			if (shiftingUp)
			{
				higherGearLabel.text = GearText(newGear.RearGearIndex);
				// The opposite direction's class is removed so only one direction class is on the
				// root when the transition starts.
				widgetRoot.RemoveFromClassList(ShiftDown);
			}
			else
			{
				lowerGearLabel.text = GearText(newGear.RearGearIndex);
				widgetRoot.RemoveFromClassList(ShiftUp);
			}

			widgetRoot.EnableInClassList(shiftingUp ? ShiftUp : ShiftDown, true);

			// The handler unregisters itself on the first transition end, so each registration
			// finishes one shift.
			widgetRoot.RegisterCallback<TransitionEndEvent>(OneTransitionEnd);
		}

		private void OneTransitionEnd(TransitionEndEvent evt)
		{
			widgetRoot.UnregisterCallback<TransitionEndEvent>(OneTransitionEnd);

			// The direction is read back from the class list rather than stored, so the copied
			// label matches the class SetAnimated added.
			if (widgetRoot.ClassListContains(ShiftUp))
			{
				currentGearLabel.text = higherGearLabel.text;
				widgetRoot.RemoveFromClassList(ShiftUp);
			}
			else
			{
				currentGearLabel.text = lowerGearLabel.text;
				widgetRoot.RemoveFromClassList(ShiftDown);
			}
		}

		private static string GearText(int gearIndex)
		{
			// Indices are zero-based: index 0 shows as 1 and index 9 as 10.
			var gearNumber = gearIndex + 1;
			// Single-digit gears get a leading zero in a fully transparent colour tag, so they
			// take up the same width as two-digit gears without showing the zero.
			var gearStr = gearNumber < 10 ? $"<color=#00000000>0</color>{gearNumber}" : gearNumber.ToString();
			return I18n.Get("ShiftingCurrentGear", gearStr).ToUpper();
		}
	}
}
