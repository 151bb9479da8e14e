/*
 * Provides plus and minus shift buttons that run caller-supplied actions on click and repeatedly
 * while held. Every 250 ms it soft-disables plus at the last gear and minus at the first. The gear
 * is read through the device set manager passed to Init. Until Init runs, or while any link down
 * to the shifting controller is null, the periodic check returns early and the button states stay
 * as they were. In mock customization mode the widget is hidden.
 */
using Sydenor.Backend.Device.Shifting.VirtualGearing;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using System;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Shifting
{
	public class ShiftingControlWidget : UitkTemplateScript, ITrainingScreenWidget, ICustomizableMock
	{
		/// <summary>
		/// These are the delay before repeats begin and the interval between repeats, in
		/// milliseconds, both passed to Clicked.
		/// </summary>
		private const double RepeatedActionDelay = 1000.0;
		private const double RepeatedActionInterval = 200.0;

		private readonly Button shiftPlusButton;
		private readonly Button shiftMinusButton;

		private DeviceSetManager deviceSetManager;

		public ShiftingControlWidget(VisualElement root) : base(root)
		{
			shiftPlusButton = root.AssertQ<Button>("ShiftPlus");
			shiftMinusButton = root.AssertQ<Button>("ShiftMinus");
			RegisterUpdateFunc(UpdateButtonsSoftDisabled, TimeSpan.FromMilliseconds(250));
		}

		public void Init(DeviceSetManager manager)
		{
			deviceSetManager = manager;
		}

		/// <summary>
		/// Each button gets the same action for the click and the repeat callbacks; a null action
		/// makes the press do nothing.
		/// </summary>
		public void SetActions(Action shiftPlusAction, Action shiftMinusAction)
		{
			shiftPlusButton.Clicked(
				() => shiftPlusAction?.Invoke(),
				() => shiftPlusAction?.Invoke(),
				TimeSpan.FromMilliseconds(RepeatedActionDelay),
				TimeSpan.FromMilliseconds(RepeatedActionInterval));

			shiftMinusButton.Clicked(
				() => shiftMinusAction?.Invoke(),
				() => shiftMinusAction?.Invoke(),
				TimeSpan.FromMilliseconds(RepeatedActionDelay),
				TimeSpan.FromMilliseconds(RepeatedActionInterval));
		}

		private void UpdateButtonsSoftDisabled()
		{
			if (deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController is not { } shiftingController)
				return;

			// An unknown (null) current gear gives null != true, so both buttons stay enabled.
			shiftPlusButton.SetSoftEnabled(shiftingController.CurrentGear?.IsLast != true);
			shiftMinusButton.SetSoftEnabled(shiftingController.CurrentGear?.IsFirst != true);
		}

		void ICustomizableMock.MockInit(RideScreenVariant variant)
		{
			SetDisplay(false);
		}
	}
}
