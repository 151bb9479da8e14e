/*
 * Drives the developer part of the settings panel: toggles and an integer field bound straight to
 * controller properties, plus a set of buttons that each open a dropdown of choices taken from the
 * controller. Init must run before any interaction, because it seeds every control from the
 * current settings and only then registers its change handler. The test-rider and debug controls
 * are wired only when the controller reports advanced dev options; otherwise their container is
 * hidden and no handlers are attached to them. Each dropdown opener gives ShowDropdown the
 * controller's item list and the position of the current value, and passes the chosen index back
 * to a controller update method.
 */
using System;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Settings {
	public class DevSection : SettingsSection {
		private readonly Toggle exhibitionModeToggle;
		private readonly Toggle simulatorToggle;
		private readonly IntegerField simulatorPowerField;
		private readonly Toggle constantPowerToggle;
		private readonly Toggle debugViewToggle;
		private readonly Button overtakingDistanceButton;
		private readonly Toggle visibilityTestToggle;
		private readonly Button performanceTestModeButton;
		private readonly Button testRidersCountButton;
		private readonly Button testRiderTypeButton;
		private readonly Button testRidersTypeButton;
		private readonly Button testRiderGenderButton;
		private readonly Button testRidersSpeedSourceButton;
		private readonly Button testRidersPowerButton;
		private readonly Button testRidersSpeedButton;
		private readonly Button testRidersCadenceButton;

		public DevSection(VisualElement root) : base(root) {
			exhibitionModeToggle = root.AssertQ<Toggle>("ExhibitionModeToggle");
			simulatorToggle = root.AssertQ<Toggle>("UseSimulatorToggle");
			simulatorPowerField = root.AssertQ<IntegerField>("SimulatorInputField");
			constantPowerToggle = root.AssertQ<Toggle>("ConstantPowerToggle");
			debugViewToggle = root.AssertQ<Toggle>("DebugInfoToggle");
			overtakingDistanceButton = root.AssertQ<Button>("OvertakingDistanceButton");
			visibilityTestToggle = root.AssertQ<Toggle>("VisibilityTestToggle");
			performanceTestModeButton = root.AssertQ<Button>("PerformanceTestModeButton");
			testRidersCountButton = root.AssertQ<Button>("TestRidersCountButton");
			testRiderTypeButton = root.AssertQ<Button>("TestRiderTypeButton");
			testRidersTypeButton = root.AssertQ<Button>("TestRidersTypeButton");
			testRiderGenderButton = root.AssertQ<Button>("TestRiderGenderButton");
			testRidersSpeedSourceButton = root.AssertQ<Button>("TestRidersSpeedSourceButton");
			testRidersPowerButton = root.AssertQ<Button>("TestRidersPowerButton");
			testRidersSpeedButton = root.AssertQ<Button>("TestRidersSpeedButton");
			testRidersCadenceButton = root.AssertQ<Button>("TestRidersCadenceButton");

			// Fixes the row height that this section's dropdowns use.
			DropdownOptionHeight = 50;
		}

		/// <summary>
		/// Each control's value is set before its callback is registered, so that seeding the
		/// initial value is not written back to the controller as a change.
		/// </summary>
		public override void Init(SettingsController controller) {
			base.Init(controller);

			exhibitionModeToggle.value = controller.ExhibitionModeEnabled;
			exhibitionModeToggle.RegisterValueChangedCallback(evt => controller.ExhibitionModeEnabled = evt.newValue);

			simulatorToggle.value = controller.SimulatorEnabled;
			simulatorToggle.RegisterValueChangedCallback(evt => controller.SimulatorEnabled = evt.newValue);

			simulatorPowerField.value = controller.SimulatorPower;
			simulatorPowerField.RegisterValueChangedCallback(evt => controller.SimulatorPower = evt.newValue);

			constantPowerToggle.value = controller.SimulatorConstantPower;
			constantPowerToggle.RegisterValueChangedCallback(evt => controller.SimulatorConstantPower = evt.newValue);

			// Only this branch attaches click handlers to the dropdown buttons. When advanced
			// options are off, those buttons stay inert, and the debug toggle is never seeded.
			if (controller.ShowAdvancedDevOptions) {
				debugViewToggle.value = controller.UserSettingsDataLocal.ShowDebugViews;
				debugViewToggle.RegisterValueChangedCallback(evt => controller.SetShowDebugViews(evt.newValue));

				// Button labels show the stored value, for example "20 m" for a distance of 20.
				// Enum values are shown as their names in upper case.
				overtakingDistanceButton.text = $"{controller.UserSettingsDataRemote.OvertakingDistance} m";
				overtakingDistanceButton.Clicked(() => OpenOvertakingDistanceDropdown(overtakingDistanceButton));

				performanceTestModeButton.text = controller.UserSettingsDataLocal.PerformanceTestMode.ToString().ToUpper();
				performanceTestModeButton.Clicked(() => OpenPerformanceTestModeDropdown(performanceTestModeButton));

				testRidersCountButton.text = controller.UserSettingsDataLocal.TestRiderCount.ToString();
				testRidersCountButton.Clicked(() => OpenTestRidersCountDropdown(testRidersCountButton));

				testRiderTypeButton.text = controller.UserSettingsDataLocal.TestRiderMode.ToString().ToUpper();
				testRiderTypeButton.Clicked(() => OpenTestRiderModeDropdown(testRiderTypeButton));

				testRidersTypeButton.text = controller.UserSettingsDataLocal.TestRidersMode.ToString().ToUpper();
				testRidersTypeButton.Clicked(() => OpenTestRidersModeDropdown(testRidersTypeButton));

				testRiderGenderButton.text = controller.UserSettingsDataLocal.TestRiderGender.ToString().ToUpper();
				testRiderGenderButton.Clicked(() => OpenTestRiderGenderDropdown(testRiderGenderButton));

				testRidersSpeedSourceButton.text = controller.UserSettingsDataLocal.TestRiderSpeedSource.ToString().ToUpper();
				testRidersSpeedSourceButton.Clicked(() => OpenTestRidersSpeedSourceDropdown(testRidersSpeedSourceButton));

				testRidersPowerButton.text = controller.UserSettingsDataLocal.TestRiderPower.ToString();
				testRidersPowerButton.Clicked(() => OpenTestRidersPowerDropdown(testRidersPowerButton));

				testRidersSpeedButton.text = controller.UserSettingsDataLocal.TestRiderSpeed.ToString();
				testRidersSpeedButton.Clicked(() => OpenTestRidersSpeedDropdown(testRidersSpeedButton));

				testRidersCadenceButton.text = controller.UserSettingsDataLocal.TestRiderCadence.ToString();
				testRidersCadenceButton.Clicked(() => OpenTestRidersCadenceDropdown(testRidersCadenceButton));

				// In advanced mode the visibility test toggle is hidden. It is never bound in
				// either branch.
				visibilityTestToggle.SetDisplay(false);
			}
			else {
				// Hides the whole block of test-rider controls, so the unwired buttons cannot be
				// reached.
				Root.AssertQ("TestRiderOptions").SetDisplay(false);
			}
		}

		/// <summary>
		/// The selected position is the stored distance's index in the static OvertakingDistances
		/// list. The chosen index goes back to UpdateOvertakingDistance, which keeps the item list
		/// and that list in the same order.
		/// </summary>
		private void OpenOvertakingDistanceDropdown(Button button) {
			ShowDropdown(
				button,
				controller.GetOvertakingDistanceItems(),
				UserSettingsDataRemote.OvertakingDistances.IndexOf(controller.UserSettingsDataRemote.OvertakingDistance),
				i => controller.UpdateOvertakingDistance(i));
		}

		/// <summary>
		/// The enum's integer value is used directly as the selected index. The item list must
		/// therefore follow the enum order starting at zero: a value of 2 highlights the third
		/// item. The same rule applies to the rider mode, riders mode, gender and speed source
		/// dropdowns below.
		/// </summary>
		private void OpenPerformanceTestModeDropdown(Button button) {
			ShowDropdown(
				button,
				controller.GetPerformanceTestModeItems(),
				(int)controller.UserSettingsDataLocal.PerformanceTestMode,
				i => controller.UpdatePerformanceTestMode(i));
		}

		/// <summary>
		/// The count is not an index, so the controller maps the stored count to its position in
		/// the item list before the dropdown opens. Power, speed and cadence do the same.
		/// </summary>
		private void OpenTestRidersCountDropdown(Button button) {
			ShowDropdown(
				button,
				controller.GetTestRiderCountItems(),
				controller.GetTestRiderCountIndex(controller.UserSettingsDataLocal.TestRiderCount),
				i => controller.UpdateTestRiderCount(i));
		}
		/// <summary>
		/// The selected index comes from the TestRiderMode enum value, and the chosen index is
		/// passed to UpdateTestRiderMode.
		/// </summary>
		private void OpenTestRiderModeDropdown(Button button) {
			ShowDropdown(
				button,
				controller.GetTestRiderModeItems(),
				(int)controller.UserSettingsDataLocal.TestRiderMode,
				i => controller.UpdateTestRiderMode(i));
		}

		private void OpenTestRidersModeDropdown(Button button) {
			ShowDropdown(
				button,
				controller.GetTestRidersModeItems(),
				(int)controller.UserSettingsDataLocal.TestRidersMode,
				i => controller.UpdateTestRidersMode(i));
		}

		/// <summary>
		/// Uses the gender enum value as the index, so the gender items must be listed in enum
		/// order.
		/// </summary>
		private void OpenTestRiderGenderDropdown(Button button) {
			ShowDropdown(
				button,
				controller.GetTestRiderGenderItems(),
				(int)controller.UserSettingsDataLocal.TestRiderGender,
				i => controller.UpdateTestRiderGender(i));
		}

		private void OpenTestRidersSpeedSourceDropdown(Button button) {
			ShowDropdown(
				button,
				controller.GetTestRiderSpeedSourceItems(),
				(int)controller.UserSettingsDataLocal.TestRiderSpeedSource,
				i => controller.UpdateTestRiderSpeedSource(i));
		}

		/// <summary>
		/// The stored power is mapped to a list position by GetTestRiderPowerIndex, and the chosen
		/// position goes back to UpdateTestRiderPower.
		/// </summary>
		private void OpenTestRidersPowerDropdown(Button button) {
			ShowDropdown(
				button,
				controller.GetTestRiderPowerItems(),
				controller.GetTestRiderPowerIndex(controller.UserSettingsDataLocal.TestRiderPower),
				i => controller.UpdateTestRiderPower(i));
		}

		private void OpenTestRidersSpeedDropdown(Button button) {
			ShowDropdown(
				button,
				controller.GetTestRiderSpeedItems(),
				controller.GetTestRiderSpeedIndex(controller.UserSettingsDataLocal.TestRiderSpeed),
				i => controller.UpdateTestRiderSpeed(i));
		}

		private void OpenTestRidersCadenceDropdown(Button button) {
			ShowDropdown(
				button,
				controller.GetTestRiderCadenceItems(),
				controller.GetTestRiderCadenceIndex(controller.UserSettingsDataLocal.TestRiderCadence),
				i => controller.UpdateTestRiderCadence(i));
		}
	}
}
