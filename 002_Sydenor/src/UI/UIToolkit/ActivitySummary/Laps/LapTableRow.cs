/*
 * Fills one laps-table row from a lap view model: name, duration, distance in the user's unit
 * system, and average heart rate, cadence and power. Each average shows "-" when the lap has no
 * such value. The colour bar takes the workout segment zone's colour, or stays transparent without
 * a zone, and a summary row gets a subtle background class.
 */
using System;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;
using Sydenor.Backend.Activity.Summary.Model;
using UnityEngine;
// ReSharper disable CheckNamespace
namespace Sydenor.UI.UIToolkit.ActivitySummary.Laps
{
    public class LapTableRow : UitkTemplateScript
    {
        private const String SummaryBackgroundColorClass = "background-subtle";
        private const String InvalidValue = "-";
        
        public LapTableRow(VisualElement root, ActivitySummaryLapViewModel lap, Boolean isSummary = false) : base(root)
        {
            root.AssertQ<Label>("NameLabel").text = lap.Title;
            root.AssertQ<Label>("DurationLabel").text = TimeFormatter.Format(lap.Duration.TotalSeconds);
            root.AssertQ<Label>("DistanceLabel").text = Units.FormatDistance(lap.DistanceInMeters, UnitSystem); 
            
            // The Has flags decide between the formatted value, upper-cased, and the "-"
            // placeholder.
            root.AssertQ<Label>("AvgHRLabel").text = lap.HasAvgHeartRate ? Units.FormatHeartRate(lap.AvgHeartRate).ToUpper() : InvalidValue;
            root.AssertQ<Label>("AvgCadenceLabel").text = lap.HasAvgCadence ? Units.FormatCadence(lap.AvgCadence).ToUpper() : InvalidValue;
            root.AssertQ<Label>("AvgPowerLabel").text = lap.HasAvgPower ? Units.FormatPower(lap.AvgPower).ToUpper() : InvalidValue;
            
            // A null zone gives Color.clear, so the bar stays in the layout but is not visible.
            root.AssertQ("ZoneColorBar").style.unityBackgroundImageTintColor = lap.WorkoutSegmentZone == null ? Color.clear : lap.WorkoutSegmentZone.Color;
            
            if (isSummary)
            {
                // The class is only ever added here; each row is a fresh clone from LapsTable, so
                // it never has to be removed.
                Root.AssertQ("Background").EnableInClassList(SummaryBackgroundColorClass, true);
            }
        }
    }
}
