/*
 * Draws a workout's planned intervals and a rider's recorded effort into one texture. Generate
 * creates the texture and stores the value function, and UpdatePlot clears and redraws that same
 * texture with the stored function, so Generate must run first. GenerateWorkoutTexture sums the
 * original intervals into a duration that maps time to x. It scales every height by the larger of
 * the highest interval and the highest effort, then draws faint original columns, then coloured
 * caps at the modified intervals' heights, then a smoothed effort curve split at skips. GetX and
 * GetY reuse the duration and scale from the last draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Utils.Drawing;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Consts;
using UnityEngine;

using Sydenor.Backend.Workout;

namespace Sydenor.UI.Workout.Activity.Chart
{
	public class WorkoutTrainingPlot : BaseWorkoutPlot
	{
		private static readonly Color EffortCurveColor = Colors.Workouts.White;

		private const int CapThickness = 4;
		private const int EffortCurveThickness = 4;

		private const int BarSpace = 4;

		/// <summary>
		/// Set once in Generate, defaulting to the segment's PrimaryValue, and reused by every
		/// UpdatePlot.
		/// </summary>
		private Func<WorkoutSegment, float> valueFunc;
		/// <summary>
		/// Sum of the original intervals' durations from the last draw; GetX divides by it, so it
		/// is zero until a draw gets past the duration check.
		/// </summary>
		private float duration;

		/// <summary>
		/// Fraction of the texture height reached by the highest averaged effort point.
		/// </summary>
		public float MaxEffortValuePosition { get; private set; }

		public void Generate(WorkoutDetail workoutOrig, WorkoutDetail workoutModif, WorkoutEffortPlotData effortData, 
			int width, int height, double ftp, double weight,
			float columnAlpha = 1f, Func<WorkoutSegment, float> valueFunc = null)
		{
			this.valueFunc = valueFunc ?? (s => s.PrimaryValue);
			
			var texture = BaseWorkoutPlot.CreateTexture(width, height, true);

			GenerateWorkoutTexture(texture, workoutOrig, workoutModif, effortData, this.valueFunc, ftp, weight, columnAlpha);

			texture.Apply();
			this.Texture = texture;
		}

		public void UpdatePlot(WorkoutDetail workoutOrig, WorkoutDetail workoutModif, WorkoutEffortPlotData effortData,
			double ftp, double weight, float columnAlpha = 1f)
		{
			// Reuses the texture made by Generate, so column x positions stay in that texture's
			// pixel width.
			var texture = this.Texture as Texture2D;
			BaseWorkoutPlot.ClearTexture(texture);
			GenerateWorkoutTexture(texture, workoutOrig, workoutModif, effortData, this.valueFunc, ftp, weight, columnAlpha);
			texture.Apply();
		}

		/// <summary>
		/// Uses the view's Width rather than the texture width; e.g. Width 600 and duration 1200
		/// give 0.5 px per unit, so time 300 maps to x 150.
		/// </summary>
		public float GetX(float time)
		{
			return time * (this.Width / this.duration);
		}

		/// <summary>
		/// MaxValue maps to MaxValuePosition × Height; e.g. MaxValue 300, MaxValuePosition 0.99 and
		/// Height 200 map value 150 to 99.
		/// </summary>
		public float GetY(float value)
		{
			return (value / this.MaxValue) * MaxValuePosition * this.Height;
		}

		private void GenerateWorkoutTexture(Texture2D texture, WorkoutDetail workoutOrig, WorkoutDetail workoutModif, 
			WorkoutEffortPlotData effortData, Func<WorkoutSegment, float> valueFunc, double ftp, double weight, float columnAlpha)
		{
			// Each early return leaves the texture as cleared or freshly created, so nothing is
			// drawn.
			if (workoutOrig is null) return;

			int width = texture.width;
			int height = texture.height;
			
			// Zero size?
			if (width == 0 || height == 0) return;
			
			this.duration = 0;
			foreach (var interval in workoutOrig.Intervals)
			{
				this.duration += interval.Duration;
			}
			// A workout with no total duration stays blank, which also keeps pps below from
			// dividing by zero.
			if (this.duration == 0) return;
			
			// Pixels per duration unit along x; every x position below is time × pps.
			float pps = width / this.duration;
			
			var maxIntervalOrig = workoutOrig.GetMaximumInterval(valueFunc);
			var maxIntervalModif = workoutModif.GetMaximumInterval(valueFunc);

			if (maxIntervalOrig == null || maxIntervalModif == null ) return;

			var maxIntervalValueOrig = valueFunc.Invoke(maxIntervalOrig);
			var maxIntervalValueModif = valueFunc.Invoke(maxIntervalModif);
			var maxIntervalValue = Mathf.Max(maxIntervalValueOrig, maxIntervalValueModif);
			
			// A non-positive interval peak leaves the plot blank rather than scaling columns by
			// it.
			if (maxIntervalValue <= 0)
			{
				return;
			}

			// Two pixel rows stay free above the tallest column.
			int columnMaxHeight = height - 2;

			float maxEffortValue = 0f;

			var effort = PrepareEffortData(effortData, workoutOrig.WorkoutSegmentsType);

			// For ERG workouts, note segment durations are in seconds, not meters - we need to
			// use the actual distance data for ERG workouts.			
			if (workoutOrig.DurationType == ArApp.Bff.Model.Response.DurationContractType.Distance && effort.Count > 1)
				effort = ResampleEffortDataToDistance(effort, effortData.DistanceSamples);

			// The peak of the smoothed samples sets a first vertical scale, which FilterEffortData
			// needs for its change threshold.
			SmoothSamples(effort);

			for (int i = 0; i < effort.Count; i++)
			{
				if (effort[i] > maxEffortValue) maxEffortValue = effort[i];
			}

			float maxValue = Mathf.Max(maxIntervalValue, maxEffortValue);
			// Pixels per value unit; it also scales the effort curve's y values when the curve is
			// drawn.
			float maxValuePerColumnHeight = columnMaxHeight / maxValue;
			float thinLineThickness = EffortCurveThickness;
			var curves = FilterEffortData(effort, effortData.Skips, pps, maxValuePerColumnHeight, thinLineThickness);

			// The peak is taken again from the averaged curve points, which can be lower than the
			// raw smoothed peak.
			maxEffortValue = 0;
			
			foreach(var c in curves)
			{
				for (int i = 0; i < c.ys.Count; i++)
				{
					if (c.ys[i] > maxEffortValue) maxEffortValue = c.ys[i];
				}
			}

			// E.g. height 200 gives columnMaxHeight 198 and MaxValuePosition 0.99; an interval
			// peak of 250 with an effort peak of 300 gives MaxIntervalValuePosition 0.99 × 250 /
			// 300 = 0.825.
			this.MaxValue = Mathf.Max(maxIntervalValue, maxEffortValue);
			this.MaxValuePosition = columnMaxHeight / (float)height;
			this.MaxIntervalValuePosition = this.MaxValuePosition * (maxIntervalValue / this.MaxValue);
			this.MaxEffortValuePosition = this.MaxValuePosition * (maxEffortValue / this.MaxValue);

			float maxColumnPerMaxValue = columnMaxHeight / this.MaxValue;

			// One column buffer is the source for every SetPixels32 call. Only its first pxHeight
			// (or cap) entries are read, so stale colours left from a taller earlier column are
			// never copied.
			var emptyRow = new Color32[height]; // Automatically initialized to transparent
			// Colours of the original intervals, keyed by Id. The modified pass looks them up for
			// its caps, so every non-skipped modified interval must share an Id with an original
			// one.
			var columnColors = new Dictionary<Guid, Color>();

			int capThickness = CapThickness;
			{
				#region Draw Workout

				float timeFrom = 0;
				int n = workoutOrig.Intervals.Count;
				for (int i = 0; i < n; i++)
				{
					var interval = workoutOrig.Intervals[i];
					
					float value = valueFunc.Invoke(interval) / this.MaxValue;

					// Height
					int pxHeight = Mathf.RoundToInt(columnMaxHeight * value);

					// Draw
					var columnColor = interval.GetColor(ftp, weight);
					// The full colour with columnAlpha is kept for the caps; the column body is
					// drawn at a fixed 0.24 alpha instead.
					columnColor.a *= columnAlpha;
					columnColors[interval.Id] = columnColor;

					columnColor.a = 0.24f;
					var columColor32 = (Color32)columnColor;

					for (int j = 0; j < pxHeight; j++)
					{
						emptyRow[j] = columColor32;
					}

					float timeTo = timeFrom + interval.Duration;
					int x = Mathf.RoundToInt(timeFrom * pps);
					int xEnd = Mathf.RoundToInt(timeTo * pps);
					
					// Each bar gives up at most 2 px per inner edge, making a gap of up to 4 px.
					// E.g. x 0 and xEnd 40 give (40 - 3) / 2 = 18, clamped to 2. A 5 px bar gives
					// 1, and bars of 4 px or less give 0.
					var spaceLength = Mathf.Clamp((xEnd - x - (BarSpace - 1)) / 2, 0, BarSpace / 2);
					// The first bar keeps its left edge and the last bar its right edge, so the
					// columns reach both ends of the texture.
					if (i > 0)
						x += spaceLength;
					if (i < n - 1)
						xEnd -= spaceLength;

					if (pxHeight > 0)
					{
						for (int j = x; j < xEnd; j++)
						{
							// Fills column j from row 0 up to pxHeight.
							texture.SetPixels32(j, 0, 1, pxHeight, emptyRow);
						}
					}

					timeFrom = timeTo;
				}

				#endregion

				#region Draw Workout After Modification

				timeFrom = 0;
				n = workoutModif.Intervals.Count;
				for (int i = 0; i < n; i++)
				{
					var interval = workoutModif.Intervals[i];

					// A skipped interval still moves time forward, so later caps stay lined up
					// with the original columns.
					if (interval.IsSkipped()) 
					{
						timeFrom += interval.Duration;
						continue;
					}
				
					float value = valueFunc.Invoke(interval) / this.MaxValue;

					// Height
					int pxHeight = Mathf.RoundToInt(columnMaxHeight * value);

					// Colors

					var columCapColor32 = (Color32)columnColors[interval.Id];

					for (int j = 0; j < capThickness; j++)
					{
						emptyRow[j] = columCapColor32;
					}

					float timeTo = timeFrom + interval.Duration;
					int x = Mathf.RoundToInt(timeFrom * pps);
					int xEnd = Mathf.RoundToInt(timeTo * pps);

					var spaceLength = Mathf.Clamp((xEnd - x - (BarSpace - 1)) / 2, 0, BarSpace / 2);
					// Neighbouring pieces with the same Id join without a gap, so they read as one
					// bar.
					if (i > 0 && workoutModif.Intervals[i - 1].Id != interval.Id)
						x += spaceLength;
					if (i < n - 1 && workoutModif.Intervals[i + 1].Id != interval.Id)
						xEnd -= spaceLength;

					// Ensure cap is not bigger than interval
					var newCapThickness = Mathf.Max(0, pxHeight - capThickness);
					var capHeight = pxHeight - newCapThickness;

					if (capHeight > 0)
					{
						for (int j = x; j < xEnd; j++)
						{
							texture.SetPixels32(j, newCapThickness, 1, capHeight, emptyRow);
						}
					}

					timeFrom = timeTo;
				}

				#endregion
			}

			#region Draw Effort Curve

			var pen = new Pen(WorkoutTrainingPlot.EffortCurveColor, EffortCurveThickness);

			foreach (var c in curves)
			{
				var xs = c.xs;
				var ys = c.ys;

				int n = ys.Count;
				for (int i = 0; i < n; i++)
				{
					// Converts the curve points in place from sample index and value units to
					// pixels.
					xs[i] *= pps;
					ys[i] *= maxValuePerColumnHeight;
				}

				// Two points give a straight line, and a single point is not drawn.
				if (n == 2)
				{
					Graphics2D.DrawLine(texture, pen, (int)xs[0], (int)ys[0], (int)xs[1], (int)ys[1]);
				}
				else if (n > 2)
				{
					// Each inner point acts as a Bezier control point, and the curve passes
					// through the midpoints between neighbours. E.g. four points P0..P3 draw
					// P0→mid(P1,P2) via P1, then mid(P1,P2)→P3 via P2, so the curve ends exactly
					// on the last point.
					float x1 = xs[0];
					float y1 = ys[0];
					for (int i = 1; i < n - 2; i++)
					{
						float x2 = (xs[i] + xs[i + 1]) / 2;
						float y2 = (ys[i] + ys[i + 1]) / 2;
						Graphics2D.DrawQuadraticBezier(texture, pen, x1, y1, xs[i], ys[i], x2, y2);
						x1 = x2;
						y1 = y2;
					}
					Graphics2D.DrawQuadraticBezier(texture, pen, x1, y1, xs[n - 2], ys[n - 2], xs[n - 1], ys[n - 1]);
				}
			}

			#endregion
		}

		/// <summary>
		/// Returns an empty list when there are no samples. Otherwise it multiplies every watt
		/// sample by the workout-unit result of converting 1 W, and NaN samples count as 0.
		/// </summary>
		private List<float> PrepareEffortData(WorkoutEffortPlotData effortData, SegmentType workoutType)
		{
			var newData = new List<float>();
			
			if (effortData == null || effortData.PowerSamples == null || effortData.PowerSamples.Count == 0) 
				return newData;

			float multiplier = WorkoutExtensions.ConvertWattsToWorkoutUnits(workoutType, 1d, effortData.Weight, effortData.Ftp);

			for (int i = 0; i < effortData.PowerSamples.Count; i++)
			{
				var val = (float)effortData.PowerSamples[i];
				if (float.IsNaN(val))
					val = 0;
				newData.Add(val * multiplier);
			}

			return newData;
		}

		/// <summary>
		/// Makes one sample per whole meter, from 0 up to the rounded final distance. If the
		/// distance list is missing or its length differs from the data, the time-based data comes
		/// back unchanged.
		/// </summary>
		private List<float> ResampleEffortDataToDistance(List<float> timeBasedData, List<double> distanceSamples) {
			if (distanceSamples == null || distanceSamples.Count != timeBasedData.Count) {
				log.Error("Bad/missing distance samples!");
				return timeBasedData;
			}
			int workoutLengthMeters = (int)Math.Round(distanceSamples.Last());

			var meterData = new List<float>(workoutLengthMeters);

			// zip the effort and distance sample lists together to keep track of each, and build a list
			// of samples in the form (effort value at time, distance).
			var sampleData = timeBasedData.Zip(distanceSamples, (effortValue, distance) => (effortValue, distance)).ToList();
			// Now, step through each meter and pick the effort value that is closest 
			int dataIndex = 0;
			for (int m = 0; m < workoutLengthMeters; ++m) {
				// Moves forward while the next sample is at least as close to meter m, so the
				// nearest sample wins and the later one wins on ties. E.g. distances 0, 3, 7 and m
				// = 2 stop at 3. This forward-only scan needs distances that never decrease.
				while (dataIndex < sampleData.Count - 1 && Math.Abs(sampleData[dataIndex + 1].distance - m) <= (Math.Abs(sampleData[dataIndex].distance - m)))
					++dataIndex;
				meterData.Add(sampleData[dataIndex].effortValue);
			}
			return meterData;
		}

		/// <summary>
		/// Runs three in-place passes of a 5-point moving average. The first two and last two
		/// samples never change, and lists shorter than 5 are left untouched. Because updates
		/// happen in place, each average already uses the newly smoothed samples to its left, and a
		/// NaN sum leaves that sample as it was.
		/// </summary>
		private void SmoothSamples(List<float> samples)
		{
			int n = 3;
			for (int k = 0; k < n; k++)
			{
				int numSamples = samples.Count - 2;
				for (int i = 2; i < numSamples; i++)
				{
					var sample = samples[i - 2] + samples[i - 1] + samples[i] + samples[i + 1] + samples[i + 2];
					if (!float.IsNaN(sample))
					{
						samples[i] = sample * 0.2f;
					}
				}
			}
		}

		/// <summary>
		/// Parallel x and y lists for one unbroken stretch of effort: x is the sample index plus a
		/// skip offset, and y is in value units until drawing converts both to pixels.
		/// </summary>
		private class Curve
		{
			public List<float> xs;
			public List<float> ys;

			public Curve()
			{
				this.xs = new List<float>();
				this.ys = new List<float>();
			}
		}

		/// <summary>
		/// Splits the effort samples at skip boundaries into one curve per range, shifting each
		/// range onto the workout time axis by its skip offset. Within a range, samples pile up and
		/// their average becomes a point once maxSamples is reached, or sooner if the average has
		/// moved more than dens pixels from the last point.
		/// </summary>
		private List<Curve> FilterEffortData(List<float> effortData, List<WorkoutIntervalSkip> skips, float pps, float ppu, float dens)
		{
			var result = new List<Curve>();

			if (effortData == null || effortData.Count == 0) return result;

			int size = effortData.Count;

			var ranges = new List<int>();
			var offsets = new List<float>();

			ranges.Add(0);
			offsets.Add(0);

			if (skips != null)
			{
				foreach (var skip in skips)
				{
					// E.g. a skip at training time 100 and workout time 100 lasting 60 starts a
					// new range at sample 101, with offset 60, so that sample is plotted at 161.
					// Ranges are taken in list order, and neighbouring ranges share their boundary
					// sample.
					int skipStart = (int)skip.TrainingTime + 1;
					float skipOffset = (float)(skip.WorkoutTime - skip.TrainingTime + skip.Duration);

					if (skipStart < size)
					{   // Might skip to the very end...

						ranges.Add(skipStart);
						offsets.Add(skipOffset);
					}
				}
			}

			ranges.Add(size - 1);

			// E.g. pps 0.5 and dens 4 give minSamples 2 and maxSamples 8; pps 2 gives 1 and 2.
			float minSamples = Mathf.CeilToInt(1f / pps);
			float maxSamples = Mathf.CeilToInt(dens / pps);

			for (int k = 0; k < ranges.Count - 1; k++)
			{
				var curve = new Curve();
				var xs = curve.xs;
				var ys = curve.ys;

				int start = ranges[k];
				int end = ranges[k + 1];
				float skipOffset = offsets[k];

				float avg;
				float sum = 0;
				int numSamples = 0;

				for (int i = start; i <= end; i++)
				{
					sum += effortData[i];
					numSamples++;
					avg = sum / numSamples;

					bool useSample = numSamples == maxSamples;

					// Ignore samples until we at least have minSamples
					bool isDifferent = false;

					if (numSamples >= minSamples && ys.Count > 0)
					{
						// ...but if the average effort is too far from last value, use them too
						var avgLast = ys[ys.Count - 1];
						isDifferent = (Mathf.Abs(avg - avgLast) * ppu) > dens;
					}

					if (useSample || isDifferent)
					{
						// Before the first point of a range, a point is added at the range start
						// so the curve begins there.
						if (xs.Count == 0 && i != start)
						{
							xs.Add(start + skipOffset);
							ys.Add(avg);
						}

						xs.Add(i + skipOffset);
						ys.Add(avg);

						sum = 0;
						numSamples = 0;
					}
				}

				// Leftover samples become a last point at the range end, so each range reaches its
				// boundary.
				if (numSamples > 0)
				{
					avg = sum / numSamples;

					if (xs.Count == 0 && end != start)
					{
						xs.Add(start + skipOffset);
						ys.Add(avg);
					}

					xs.Add(end + skipOffset);
					ys.Add(avg);
				}

				result.Add(curve);
			}

			return result;
		}
	}
}
