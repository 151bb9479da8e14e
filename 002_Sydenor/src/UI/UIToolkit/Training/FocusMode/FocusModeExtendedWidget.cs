/*
 * Drives the large focus-mode readout for one chosen indicator: a main value with units, an
 * optional average value and, for power indicators, a zone line. Set picks the indicator and
 * SetRider picks the rider. Both end in ReloadExtendedWidget, which restyles the icon and forces a
 * refresh. Between those calls SparseUpdate runs every 100 ms but rewrites the labels only once
 * the indicator's own update period has passed since the last write.
 */
using System;
using System.Linq;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Common;
using Sydenor.UI.UIToolkit.Training.Main;
using Sydenor.UI.Training.Customization;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.FocusMode
{
    public class FocusModeExtendedWidget : BaseMainInfoWidget
    {
        private readonly Label mainValueLabel;
        private readonly Label mainValueUnitsLabel;

        private readonly Label secondaryValueTitle;
        private readonly Label secondaryValueLabel;

        private float lastExtendedWidgetUpdate;
        private SydenorRider rider;

        /// <summary>
        /// True for the four power indicators (plain or 3-second average, absolute or per weight).
        /// It decides whether the zone line is shown and whether zones are loaded.
        /// </summary>
        private bool IsPowerBasedWidget =>
            currentIndicatorType == TrainingStatsMainIndicatorType.Power
            || currentIndicatorType == TrainingStatsMainIndicatorType.Power3SecAvg
            || currentIndicatorType == TrainingStatsMainIndicatorType.PowerPerWeight
            || currentIndicatorType == TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg;

        public FocusModeExtendedWidget(VisualElement root) : base(root)
        {
            var extendedWidget = root.AssertQ("FocusModeExtendedWidget");

            zoneLine = extendedWidget.AssertQ("ZoneLine");
            // The first child of ZoneLine serves as the template for zone elements, so the markup
            // must hold at least one child; First throws on an empty sequence.
            zoneTemplate = zoneLine.Children().First().GetTemplate();

            var currentValueWidget = extendedWidget.AssertQ("CurrentValue");
            mainValueIcon = currentValueWidget.AssertQ("Icon");
            mainValueLabel = currentValueWidget.AssertQ<Label>("Value");
            mainValueUnitsLabel = currentValueWidget.AssertQ<Label>("Units");

            var secondaryValueWidget = extendedWidget.AssertQ("AverageValue");
            secondaryValueTitle = secondaryValueWidget.AssertQ<Label>("Avg");
            secondaryValueLabel = secondaryValueWidget.AssertQ<Label>("AvgValue");

            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(100));
        }

        public void Set(TrainingStatsMainIndicatorType indicatorType)
        {
            // This is stored first because IsPowerBasedWidget and HasAvgValue below both read the
            // new type.
            currentIndicatorType = indicatorType;
            zoneLine.SetDisplay(IsPowerBasedWidget);

            secondaryValueTitle.SetDisplay(currentIndicatorType.HasAvgValue());
            secondaryValueLabel.SetDisplay(currentIndicatorType.HasAvgValue());

            if (IsPowerBasedWidget)
            {
                LoadZones();
            }

            ReloadExtendedWidget();
        }

        public void SetRider(SydenorRider riderToSet)
        {
            rider = riderToSet;
            // Zones are loaded here for every indicator type, whereas Set loads them only for
            // power indicators.
            LoadZones();
            ReloadExtendedWidget();
        }

        private void ReloadExtendedWidget()
        {
            // Zeroing the timestamp lets the SparseUpdate call below normally pass the throttle,
            // so a new indicator or rider shows at once instead of waiting out the period.
            lastExtendedWidgetUpdate = 0;

            var mainValueIconStyle = mainValueIcon.style;
            mainValueIconStyle.backgroundImage = Resources.Load<Texture2D>(currentIndicatorType.GetIconPath());
            mainValueIconStyle.unityBackgroundImageTintColor = currentIndicatorType.HasColoredIcon() ? Colors.Design3.NonContextual.JonquilYellow.Default : Colors.White;

            SparseUpdate();
        }

        private void SparseUpdate()
        {
            if (rider == null)
            {
                mainValueLabel.text = "-";
                secondaryValueLabel.text = "-";
                return;
            }

            var mainValue = GetRiderPowerValue(rider);

            //Resist frequent updates
            var updatePeriod = MainWidgetIndicators.GetIndicatorUpdateFrequency(currentIndicatorType);
            // Example: with a 1 s period and the last write at 10.0 s, a tick at 10.5 s returns
            // here and a tick at 11.0 s writes the labels.
            if (UnityEngine.Time.time - lastExtendedWidgetUpdate < updatePeriod.TotalSeconds) { return; }

            var mainIndicatorValueParts = GetMainIndicatorValueParts(rider, mainValue);
            var secondaryIndicatorValueParts = GetSecondaryIndicatorValueParts(rider);

            // Index 0 holds the value and index 1 the units. With no parts the value shows a dash
            // and the units go blank, while the secondary line joins both parts with a space.
            mainValueLabel.text = mainIndicatorValueParts.IsNullOrEmpty() ? "-" : mainIndicatorValueParts[0].ToUpper();
            mainValueUnitsLabel.text = mainIndicatorValueParts.IsNullOrEmpty() ? string.Empty : mainIndicatorValueParts[1].ToUpper();
            secondaryValueLabel.text = secondaryIndicatorValueParts.IsNullOrEmpty() ? "-" : $"{secondaryIndicatorValueParts[0]} {secondaryIndicatorValueParts[1]}";

            lastExtendedWidgetUpdate = UnityEngine.Time.time;

            UpdateZoneDistributionIncremental(rider, mainValue);

            if (!IsPowerBasedWidget) { return; }

            // Riders that are not a RealRider, or that have no power zones, fall back to zone 0.
            var currentZone = (rider as RealRider)?.PowerZones?.GetZone(mainValue) ?? 0;
            UpdateZones(currentZone, zoneDistribution);
        }
    }
}
