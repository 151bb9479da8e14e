/*
 * Holds separate, initially empty lists of 2D sample points for power and for heart rate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.Training.WorkoutProgress
{
	public class WorkoutEffortSampleData
	{
		public List<Vector2> PowerSamples = new List<Vector2>();
		public List<Vector2> HeartRateSamples = new List<Vector2>();
	}
}
