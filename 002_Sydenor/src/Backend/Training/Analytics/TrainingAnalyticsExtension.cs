/*
 * Derives a completion percentage from 0 to 100 with two decimals, logging the inputs at Info
 * level.
 */
using System;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Maths;

namespace Sydenor.Backend.Training.Analytics
{
	public static class TrainingAnalyticsExtension
	{
		private static readonly ILogger Log = SydenorLogger.GetLogger();

		public static double GetCompletePercent(this MainTrainingActivityAnalyticsData data)
		{
			if (data == null)
			{
				return 0;
			}

			// Workouts divide Time by WorkedTime: 1800 over 1200 gives 150, which is clamped to
			// 100. Other types divide Distance by RouteLength, so 12.5 of 40 gives 31.25. A zero
			// divisor returns 0, as does null data.
			if (data.TrainingType == AnalyticTrainingType.Workout)
			{
				Log.Info("Calculating completion percentage of workout - [Time: {Time}, WorkedTime: {WorkedTime}]", data.Time, data.WorkedTime);
				return data.WorkedTime == 0
					? 0
					: VTMath.Clamp(Math.Round(data.Time / data.WorkedTime * 100, 2), 0, 100);
			}

			Log.Info("Calculating completion percentage of route ride - [Distance: {Distance}, Route Length: {RouteLength}]", data.Distance, data.RouteLength);
			return data.RouteLength == 0
				? 0
				: VTMath.Clamp(Math.Round(data.Distance / data.RouteLength * 100, 2), 0, 100);
		}
	}
}
