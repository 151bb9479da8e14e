/*
 * Holds pace partner power values, serialized to JSON as pace_riders_power.
 */
using System;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Training.Analytics
{
	[Serializable]
	public class AnalyticPacePartnerSettings
	{
		[JsonPropertyName("pace_riders_power")] public decimal[] PaceRidersPower { get; set; }
	}
}
