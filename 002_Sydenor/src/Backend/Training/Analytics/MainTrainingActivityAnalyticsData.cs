/*
 * Carries one main training's values for analytics. GetCompletePercent derives completion from it,
 * comparing Time with WorkedTime for workouts and Distance with RouteLength for every other
 * training type.
 */
using System;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training.Analytics
{
	public class MainTrainingActivityAnalyticsData
	{
		public IRider UserRider { get; set; }
		public double RouteLength { get; set; }
		public int RouteId { get; set; }
		public string EventId { get; set; }
		public double DelayedStart { get; set; }
		public double Time { get; set; }
		public double TotalPauseTime { get; set; }
		public double WorkedTime { get; set; }
		public double Distance { get; set; }
		public AnalyticTrainingType TrainingType { get; set; }
		public int? WorkoutId { get; set; }
		public int GhostRiderCount { get; set; }
		public int VirtualRiderCount { get; set; }
		public AnalyticPacePartnerSettings PacePartnerSettings { get; set; }
		public Guid AnalyticActivityId { get; set; }
		public bool PersonalBestEnabled { get; set; }
		public double RealityLevel { get; set; }
	}
}
