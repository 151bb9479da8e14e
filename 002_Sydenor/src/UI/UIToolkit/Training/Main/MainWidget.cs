/*
 * Drives the main ride-screen widget: a large main value with an icon, a secondary value box, a
 * zone bar, a target power line and a customizable set of indicators laid out over two rows. Init
 * stores the screen variant and route, builds the indicators from the customization for that
 * variant, loads zones and registers SparseUpdate to run every 100 ms. SetTraining and SetRider
 * swap the rider and rebuild both zones and indicators. The customization hooks rebuild the
 * indicators after an edit, a reset or an outside change. In mock mode the widget shows preview
 * values from MainWidgetIndicators instead of live rider data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device;
using Sydenor.UI.Training.Customization;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Common;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.Main.Customize;
using Sydenor.UI.Workout.Training;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.UIToolkit.Training.Main {
	public class MainWidget : BaseMainInfoWidget, ICustomizableEditation, ICustomizableAffected, ICustomizableMock {
		private readonly MainWidgetIndicators            indicators;
		private readonly MainWidgetTargetPowerLine       targetPowerLine;
		private readonly List<MainWidgetIndicators.Indicator> indicatorItems = new();
		private readonly VisualElement mainValueBox;
		private readonly Label         mainValueLabel;
		private readonly VisualElement secondaryValueBox;
		private readonly Label         secondaryValueTitle;
		private readonly Label         secondaryValueLabel;
		private readonly VisualElement indicatorLine1;
		private readonly VisualElement indicatorLine2;

		private             RideScreenVariant rideScreenVariant;
		private             SydenorRider        rider;
		private             RouteDetail       routeDetail;
		private             float             lastMainIndicatorUpdate;
		private             bool              mockMode;

		/// <summary>
		/// A null rider also counts as spectating, because null is never a RealRider.
		/// </summary>
		private bool IsSpectating => rider is not RealRider;

		public Action OnCustomizeReload { get; set; }

		public MainWidget(VisualElement root, MainWidgetIndicators indicators) : base(root) {
			this.indicators = indicators;

			mainValueBox = root.AssertQ("MainValue");
			mainValueIcon = mainValueBox.AssertQ("Icon");
			mainValueLabel = mainValueBox.AssertQ<Label>("Label");

			zoneLine = root.AssertQ("ZoneLine");
			// The first child of the zone line serves as the zone template, so the layout must
			// contain at least one zone element or First() throws.
			zoneTemplate = zoneLine.Children().First().GetTemplate();

			targetPowerLine = new(root.AssertQ("TargetPowerLine"), zoneLine);

			secondaryValueBox = root.AssertQ("AdditionalValue");
			secondaryValueTitle = secondaryValueBox.AssertQ<Label>("Label");
			secondaryValueLabel = secondaryValueBox.AssertQ<Label>("Value");

			VisualElement customizables = root.AssertQ("Customizables");
			indicatorLine1 = customizables.Q("FirstLine");
			indicatorLine2 = customizables.Q("SecondLine");
		}

		public void Init(RideScreenVariant variant, RouteDetail routeToSet, 
			WorkoutEffortController workoutEffortController = null) {
			rideScreenVariant = variant;
			routeDetail = routeToSet;
			targetPowerLine.Init(workoutEffortController);
			ReloadIndicators();
			LoadZones();
			// Registered after the first reload, so the periodic update only ever sees indicators
			// that have already been built.
			RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(100));
		}

		public void SetTraining(IRealRiderTraining<BaseRouteRider> newTraining) {
			// A training that is not a WorkoutTraining reaches the target power line as null, and
			// a null training also clears the rider.
			SetRider(newTraining?.MainRider);
			targetPowerLine.SetTraining(newTraining as WorkoutTraining, rideScreenVariant);
		}

		public void SetRider(SydenorRider riderToSet) {
			rider = riderToSet;
			LoadZones();
			ReloadIndicators();
		}

		public void HighlightValues(IReadOnlyList<UiSydenorAttribute> attributesToHighlight) {
			mainValueBox.EnableInClassList("highlight", attributesToHighlight.Contains(UiSydenorAttribute.Power));

			indicatorItems.ForEach(x =>
				x.Root.EnableInClassList("highlight", attributesToHighlight.Contains(x.HighlightingAttribute)));
		}

		private void ReloadIndicators() {
			currentIndicatorType = customizationManager.GetMainWidget(rideScreenVariant).MainIndicatorType;

			mainValueIcon.style.backgroundImage =
				Resources.Load<Texture2D>(currentIndicatorType.GetIconPath());
			mainValueLabel.style.fontSize = GetMainIndicatorFontSize(currentIndicatorType);
			secondaryValueTitle.SetDisplay(currentIndicatorType.HasAvgValue());
			// Resetting to 0 makes Time.time minus the last update exceed the throttle interval in
			// normal play, so the next UpdateMainIndicator redraws at once.
			lastMainIndicatorUpdate = 0;

			List<TrainingStatsIndicatorType> indicatorsToReload =
				customizationManager.GetMainWidget(rideScreenVariant).SelectedIndicators;
			indicatorItems.Clear();
			indicatorLine1.Clear();
			indicatorLine2.Clear();
			indicatorLine1.SetDisplay(indicatorsToReload.Count > 0);
			// The second row is shown only when there are more than three indicators.
			indicatorLine2.SetDisplay(indicatorsToReload.Count > 3);

			for (int i = 0; i < indicatorsToReload.Count; i++) {
				MainWidgetIndicators.Indicator indicatorItem = indicators.CreateIndicator(indicatorsToReload[i]);
				indicatorItem.Root.AddToClassList("indicator");
				indicatorItems.Add(indicatorItem);

				// Grade indicators need route and rider data; in mock mode they get preview data
				// instead, because Init passed a null route.
				if (indicatorItem is MainWidgetIndicators.AdvancedGradeIndicator grade) {
					if (mockMode) {
						grade.Grade.MockInit();
					} else {
						grade.Grade.Init(routeDetail);
						grade.Grade.SetRider(rider);
					}
				}

				// Row split: with 3 indicators all sit on row one; with 4, indices 2 and 3 go to
				// row two (2+2); with 5, indices 0–2 stay on row one and 3–4 go to row two (3+2);
				// with 6 the split is 3+3.
				if (i > 2 || (indicatorsToReload.Count == 4 && i == 2)) {
					indicatorLine2.Add(indicatorItem.Root);
				} else {
					indicatorLine1.Add(indicatorItem.Root);
				}
			}

			// Refreshes immediately, so rebuilt indicators show values without waiting for the
			// next 100 ms tick.
			SparseUpdate();
		}

		private void SparseUpdate() {
			// Mock mode returns early, so live rider data never overwrites the preview values.
			if (mockMode) {
				MockMainIndicator();
				indicatorItems.ForEach(x => indicators.UpdateMockIndicator(x, UnitSystem));
				return;
			}

			// With no rider the main and secondary labels show dashes, but the indicators are
			// still updated with the null rider so they can show their own empty state.
			if (rider == null) {
				mainValueLabel.text = "-";
				secondaryValueLabel.text = "-";
				indicatorItems.ForEach(x => indicators.UpdateIndicator(x, rider, UnitSystem));
				return;
			}

			double riderPowerValue = GetRiderPowerValue(rider);
			UpdateMainIndicator(riderPowerValue);

			// Only a real rider feeds the running zone distribution; spectated riders are drawn
			// against fallback zones and their distribution.
			if (!IsSpectating) {
				UpdateZoneDistributionIncremental(rider, riderPowerValue);
				// Falls back to zone 0 when the rider has no power zones.
				int zone = ((RealRider)rider).PowerZones?.GetZone(riderPowerValue) ?? 0;
				UpdateZones(zone, zoneDistribution);
			} else {
				int zone = fallbackZones?.GetZone(riderPowerValue) ?? 0;
				UpdateZones(zone, fallbackZonesDistribution);
			}

			indicatorItems.ForEach(x => indicators.UpdateIndicator(x, rider, UnitSystem));
		}

		private void UpdateMainIndicator(double currentPowerValue) {
			TimeSpan targetIndicatorUpdateFrequency =
				MainWidgetIndicators.GetIndicatorUpdateFrequency(currentIndicatorType);
			// Throttles redraws per indicator type: with a 1 s frequency, a last update at 10.0 s
			// and a current time of 10.5 s, the method returns without drawing.
			if (UnityEngine.Time.time - lastMainIndicatorUpdate < targetIndicatorUpdateFrequency.TotalSeconds) {
				return;
			}

			string[] mainIndicatorValueParts = GetMainIndicatorValueParts(rider, currentPowerValue);
			// A non-empty result must hold at least two parts, value then unit, and is shown as
			// "value UNIT".
			mainValueLabel.text = mainIndicatorValueParts.IsNullOrEmpty()
				? "-"
				: mainIndicatorValueParts[0] + " " + mainIndicatorValueParts[1].ToUpper();

			// When spectating, the secondary box is hidden instead of filled.
			if (IsSpectating) {
				secondaryValueBox.SetDisplay(false);
			} else {
				string[] secondaryIndicatorValueParts = GetSecondaryIndicatorValueParts(rider);
				secondaryValueLabel.text = secondaryIndicatorValueParts.IsNullOrEmpty()
					? "-"
					: secondaryIndicatorValueParts[0].ToUpper();
				secondaryValueBox.SetDisplay(true);
			}

			lastMainIndicatorUpdate = UnityEngine.Time.time;
		}

		/// <summary>
		/// Font size is picked by indicator type: 80 for power and FTP, 68 for power per weight, 58
		/// for speed, and 72 for every other type.
		/// </summary>
		public static float GetMainIndicatorFontSize(TrainingStatsMainIndicatorType indicatorType) {
			return indicatorType switch {
				TrainingStatsMainIndicatorType.Power or
					TrainingStatsMainIndicatorType.Power3SecAvg => 80,
				TrainingStatsMainIndicatorType.PowerPerWeight or
					TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg => 68,
				TrainingStatsMainIndicatorType.Ftp or TrainingStatsMainIndicatorType.Ftp3SecAvg => 80,
				TrainingStatsMainIndicatorType.Speed => 58,
				TrainingStatsMainIndicatorType.HeartRate => 72,
				TrainingStatsMainIndicatorType.Cadence => 72,
				TrainingStatsMainIndicatorType.Calories => 72,
				TrainingStatsMainIndicatorType.KJ => 72,
				TrainingStatsMainIndicatorType.Distance => 72,
				TrainingStatsMainIndicatorType.Elevation => 72,
				_ => 72
			};
		}

		void ICustomizableEditation.OnCustomizeEdit() {
			// The callback rebuilds this widget first, then notifies any listener through
			// OnCustomizeReload.
			var screen = UitkScreensManager.Instance.InstantiateScreen<MainWidgetCustomizeScreen>();
			screen.Init(rideScreenVariant, () => {
				ReloadIndicators();
				OnCustomizeReload?.Invoke();
			});
			Screens.Push(screen);
		}

		void ICustomizableEditation.OnCustomizeReset() {
			// Writes the default indicators and main type for this variant into the stored
			// customization, then rebuilds the widget from it.
			customizationManager.SetMainWidget(rideScreenVariant, x => {
				x.SelectedIndicators = MainWidgetCustomization.GetDefaultIndicators(rideScreenVariant);
				x.MainIndicatorType = MainWidgetCustomization.GetDefaultMainType(rideScreenVariant);
			});
			ReloadIndicators();
		}

		void ICustomizableAffected.OnCustomizeUpdate() {
			ReloadIndicators();
			targetPowerLine.CustomizationChanged(rideScreenVariant);
		}

		void ICustomizableMock.MockInit(RideScreenVariant variant) {
			// mockMode is set before Init, so ReloadIndicators calls MockInit on grade indicators
			// and SparseUpdate shows mock values from the first update on.
			mockMode = true;
			Init(variant, null);
			// The fixed distribution over eight zones sums to 1.0 (0.05+0.2+0.25+0.4+0.1), and
			// zone 4 is passed as the current zone.
			float[] mockZones = {
				0.05f,
				0.2f,
				0.25f,
				0.4f,
				0.1f,
				0,
				0,
				0
			};
			UpdateZones(4, mockZones);
			MockMainIndicator();
			// The Watch variant hides the secondary box in the preview.
			secondaryValueBox.SetDisplay(!(variant == RideScreenVariant.Watch));
		}

		private void MockMainIndicator() {
			mainValueLabel.text = MainWidgetIndicators.GetMainIndicatorMockValue(currentIndicatorType, UnitSystem);
			secondaryValueLabel.text = MainWidgetIndicators.GetMainIndicatorAvgMockValue(currentIndicatorType, UnitSystem);
			secondaryValueTitle.SetDisplay(currentIndicatorType.HasAvgValue());
			mainValueLabel.style.fontSize = GetMainIndicatorFontSize(currentIndicatorType);

			mainValueIcon.style.backgroundImage =
				Resources.Load<Texture2D>(currentIndicatorType.GetIconPath());
			// Types with a colored icon are tinted yellow; all others are tinted white, which
			// leaves the texture's own colors unchanged.
			mainValueIcon.style.unityBackgroundImageTintColor = currentIndicatorType.HasColoredIcon()
				? Consts.Colors.Design3.NonContextual.JonquilYellow.Default
				: Color.white;
		}
	}
}
