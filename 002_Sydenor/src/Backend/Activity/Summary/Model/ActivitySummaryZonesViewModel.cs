using System;
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using UnityEngine;

namespace Sydenor.Backend.Activity.Summary.Model
{
	public class ActivitySummaryZoneViewModel
	{
		public string Title { get; }
		public string Description { get; }
		public Color Color { get; }
		public int Percentage { get; }
		public TimeSpan TimeSpent { get; }
		public string ZoneRange { get; }
		public string ValueRange { get; }

		public ActivitySummaryZoneViewModel(string title, Color color, int percentage, string description,
			TimeSpan timeSpent, string zoneRange, string valueRange)
		{
			Title = title;
			Color = color;
			Percentage = percentage;
			Description = description;
			TimeSpent = timeSpent;
			ZoneRange = zoneRange;
			ValueRange = valueRange;
		}
	}

	public abstract class ActivitySummaryZonesViewModel
	{
		/// <summary>
		/// Shown in the header.
		/// </summary>
		public abstract string Title { get; }

		/// <summary>
		/// Primary unit of measurement of this metric showed in TITLE. Shown next to average value
		/// Voltage, Cadence, Speed, Power
		/// </summary>
		public abstract string PrimaryUnit { get; }

		/// <summary>
		/// Primary value of metric.
		/// When represents power >> avg power
		/// When represents hr >> avg HR
		/// When represents speed >> avg speed
		/// </summary>
		public double PrimaryAvgValue { get; }

		/// <summary>
		/// Secondary value of metric. This is something like stress score, esti. power, nothing means NaN
		/// When represents power >> avg esti power
		/// When represents hr >> avg TL score
		/// </summary>
		public double? SecondaryAvgValue { get; protected set; }

		/// <summary>
		/// Unit of measurement of SECONDARY VALUE
		/// TSS, W, TL
		/// </summary>
		public string SecondaryUnit { get; protected set; }

		public bool HasSecondaryValue => SecondaryAvgValue.HasValue && !double.IsNaN(SecondaryAvgValue.Value);
		
		public SydenorAttribute AttributeType { get; }

		public List<ActivitySummaryZoneViewModel> Zones { get; }

		public bool Invalid { get; private set; }

		/// <summary>
		/// When Invalid is set, Zones stays null and no zone rows are built; PrimaryAvgValue is
		/// still set, possibly to NaN.
		/// </summary>
		protected ActivitySummaryZonesViewModel(ITrainingActivity activity, SydenorAttribute attribute,
			IUserZoneItemsContainer zones, string zoneGeneralUnit)
		{
			AttributeType = attribute;

			PrimaryAvgValue =
				activity.TimeseriesStats.TryGetValue(attribute, out var stats)
					? stats.Avg
					: double.NaN;

			var buffer = activity.Timeseries.GetValueOrDefault(attribute);

			// Stats missing while the samples exist does not mark the model invalid; only a zero
			// valid count does.
			if (buffer == null
			    || (stats != null && stats.ValidCount <= 0)
			    || zones == null)
			{
				Invalid = true;
				return;
			}

			Zones = new List<ActivitySummaryZoneViewModel>();
			SetZones(zones, buffer, activity.MovingTimeInSeconds, zoneGeneralUnit);
		}

		private void SetZones(IUserZoneItemsContainer zones, IReadOnlyList<double> buffer, double movingTime, 
			string zoneRelativeRangeUnit)
		{
			// Percentages are integers, so the time per zone is rounded to whole percents of the
			// moving time.
			var zonesPercent = ActivityHelper.GetIntegerPercentTimeInZones(zones, buffer);
			for (int i = 0; i < zones.Count; i++)
			{
				var zoneItem = zones.Items[i];

				var percent = zonesPercent[i];

				var color = ColorUtils.FromHex(zoneItem.Color);
				// For example, 3600 s of moving time and 25% gives 900 s in the zone.
				var spentTime = TimeSpan.FromSeconds(movingTime * percent / 100d);
				// The last zone has no upper bound, so it is shown as "min +".
				var zoneIsMax = i == zones.Count - 1;

				var percentRange = zoneIsMax
					? $"({zoneItem.PercentMin:0}% {zoneRelativeRangeUnit} +)"
					: $"({zoneItem.PercentMin:0} - {zoneItem.PercentMax:0}% {zoneRelativeRangeUnit})";

				var valuesRange = zoneIsMax
					? $"{zoneItem.AbsMin:0} {PrimaryUnit.ToUpperInvariant()} +"
					: $"{zoneItem.AbsMin:0} - {zoneItem.AbsMax:0} {PrimaryUnit.ToUpperInvariant()}";

				Zones.Add(new ActivitySummaryZoneViewModel
				(
					zoneItem.Name,
					color,
					percent,
					zoneItem.Description,
					spentTime,
					percentRange,
					valuesRange
				));
			}
		}
	}
}
