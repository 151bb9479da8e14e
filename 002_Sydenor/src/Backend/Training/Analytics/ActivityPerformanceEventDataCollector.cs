/*
 * Sends the activity_performance event at version 2-0-0, tagged with the training session id. The
 * FPS and auto-quality methods write one duration parameter per bucket and fill zeros when no data
 * exists, so the keys stay present. SendAsync sends only when parameters have been written, so an
 * untouched collector sends nothing.
 */
using System.Threading.Tasks;
using JetBrains.Annotations;
using PeldaRia.Analytics.Model;
using PeldaRia.Analytics.Common;
using PeldaRia.Maths;
using System;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Training.Analytics
{
	[UsedImplicitlyAttribute]
	public class ActivityPerformanceEventDataCollector : BaseGenericAnalyticsEventDataCollector
	{
		public override string EventName => "activity_performance";

		public override async Task SendAsync()
		{
			// With no parameters the event is dropped rather than sent empty.
			if (DataCollector.HasParams)
			{
				await base.SendAsync();
			}
		}

		public override void Init(IAnalyticEventDataCollector eventDataCollector)
		{
			base.Init(eventDataCollector);
			DataCollector.WithVersion("2-0-0");
		}

		public ActivityPerformanceEventDataCollector WithLagsCount(int lagsCount)
		{
			DataCollector.WithParameterValue("lags_count", lagsCount);
			return this;
		}

		public ActivityPerformanceEventDataCollector WithTrainingSessionId(Guid trainingSessionId)
		{
			DataCollector.WithUniqueId(trainingSessionId.ToString());
			return this;
		}

		public ActivityPerformanceEventDataCollector WithFpsData(TrainingAnalyticsFpsData fpsData)
		{
			// A null fpsData still writes all five buckets as 0, so the event keeps the same keys.
			if (fpsData == null)
			{
				DataCollector.WithParameterValue("fps_0_10_duration", 0)
					.WithParameterValue("fps_10_20_duration", 0)
					.WithParameterValue("fps_20_25_duration", 0)
					.WithParameterValue("fps_25_30_duration", 0)
					.WithParameterValue("fps_30_inf_duration", 0);
			}
			else
			{
				// Each bucket duration is converted with VTMath.RountToInt before sending.
				DataCollector.WithParameterValue("fps_0_10_duration", VTMath.RountToInt(fpsData.From0To10Duration))
					.WithParameterValue("fps_10_20_duration", VTMath.RountToInt(fpsData.From10To20Duration))
					.WithParameterValue("fps_20_25_duration", VTMath.RountToInt(fpsData.From20To25Duration))
					.WithParameterValue("fps_25_30_duration", VTMath.RountToInt(fpsData.From25To30Duration))
					.WithParameterValue("fps_30_inf_duration", VTMath.RountToInt(fpsData.From30ToInfDuration));
			}

			return this;
		}

		public ActivityPerformanceEventDataCollector WithAutoQualityData(IGraphicsQualityStatus graphicsQualityStatus)
		{
			// With analyzed data the change count is always written. The five per-level durations
			// are written only when the array holds at least five entries. Extra entries are
			// ignored, and a shorter or null array leaves the duration keys absent.
			if (graphicsQualityStatus.HasAutoQualityAnalyzedData())
			{
				var autoQualityArray = graphicsQualityStatus.AutoQualityDurations;
				DataCollector.WithParameterValue("auto_quality_change_count", graphicsQualityStatus.AutoQualityChangeCount);
				if (autoQualityArray != null && autoQualityArray.Length >= 5)
				{
					DataCollector.WithParameterValue("auto_quality_0_duration", VTMath.RountToInt(autoQualityArray[0]))
						.WithParameterValue("auto_quality_1_duration", VTMath.RountToInt(autoQualityArray[1]))
						.WithParameterValue("auto_quality_2_duration", VTMath.RountToInt(autoQualityArray[2]))
						.WithParameterValue("auto_quality_3_duration", VTMath.RountToInt(autoQualityArray[3]))
						.WithParameterValue("auto_quality_4_duration", VTMath.RountToInt(autoQualityArray[4]));
				}
			}
			else
			{
				// Without analyzed data every auto-quality key is written as 0.
				DataCollector.WithParameterValue("auto_quality_change_count", 0)
					.WithParameterValue("auto_quality_0_duration", 0)
					.WithParameterValue("auto_quality_1_duration", 0)
					.WithParameterValue("auto_quality_2_duration", 0)
					.WithParameterValue("auto_quality_3_duration", 0)
					.WithParameterValue("auto_quality_4_duration", 0);
			}

			return this;
		}
	}
}
