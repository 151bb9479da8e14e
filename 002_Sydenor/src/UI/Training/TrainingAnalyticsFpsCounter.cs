/*
 * Adds up how many seconds were spent at each whole frame rate from 0 to 60, reading the rate from
 * the shared FpsCounter, and turns those totals into duration buckets for training analytics.
 * Update adds each frame's delta time to the slot for its rounded, clamped rate, and Create sums
 * ranges of slots through GetTime.
 */
using System;
using Sydenor.Backend.Training.Analytics;
using PeldaRia.Maths;
using PeldaRia.Utils.Performance;
using UnityEngine;

namespace Sydenor.UI.Training
{
	public class TrainingAnalyticsFpsCounter : MonoBehaviour
	{
		public const int MaxFps = 60;

		public bool IsPaused { get; set; }

		/// <summary>
		/// There is one slot per whole frame rate from 0 to MaxFps, so 61 entries. Slot 60 also
		/// collects every rate above 60.
		/// </summary>
		private readonly double[] times = new double[MaxFps + 1];
		private FpsCounter counter;

		private void Start()
		{
			counter = FpsCounter.SharedInstance;
		}

		public double GetTime(int from, int to)
		{
			double time = 0;

			// Only the upper bound is clamped, which lets Create pass int.MaxValue for an
			// open-ended range. For example, GetTime(30, int.MaxValue) sums slots 30 through 60.
			to = Math.Min(to, MaxFps);

			for (int i = from; i <= to; i++)
			{
				time += times[i];
			}

			return time;
		}

		private void Update()
		{
			if (IsPaused || counter == null)
			{
				return;
			}

			var fps = counter.Fps;

			if (double.IsNaN(fps) || double.IsInfinity(fps))
			{
				return;
			}

			var fpsInt = VTMath.RoundToInt(fps);
			// A rate of 75.4 rounds to 75 and is then counted in slot 60.
			fpsInt = VTMath.Clamp(fpsInt, 0, MaxFps);

			times[fpsInt] += Time.deltaTime;
		}

		public TrainingAnalyticsFpsData Create()
		{
			if (counter == null)
			{
				// Without a counter from Start, every bucket keeps its default value.
				return new TrainingAnalyticsFpsData();
			}

			return new TrainingAnalyticsFpsData()
			{
				From0To10Duration = GetTime(0, 9),
				From10To20Duration = GetTime(10, 19),
				From20To25Duration = GetTime(20, 24),
				From25To30Duration = GetTime(25, 29),
				From30ToInfDuration = GetTime(30, int.MaxValue),
			};
		}
	}
}
