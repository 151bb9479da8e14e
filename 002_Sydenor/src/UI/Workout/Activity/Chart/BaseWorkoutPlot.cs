/*
 * Shared base for the workout chart images. It holds the scale values a subclass works out while
 * drawing, and it has helpers that make an RGBA32 texture with clamped, unfiltered pixels and
 * reset every pixel to transparent, so a plot can redraw into the same texture.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Activity.Chart
{
	public class BaseWorkoutPlot : UIRawImage
	{
		public float MaxValue { get; protected set; }
		public float MaxValuePosition { get; protected set; }
		/// <summary>
		/// WorkoutTrainingPlot sets these three as fractions of the texture height, except
		/// MaxValue, which is in workout value units.
		/// </summary>
		public float MaxIntervalValuePosition { get; protected set; }

		protected static Texture2D CreateTexture(int width, int height, bool transparent)
		{
			var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			texture.wrapMode = TextureWrapMode.Clamp;
			texture.filterMode = FilterMode.Point;
			if (transparent)
			{
				BaseWorkoutPlot.ClearTexture(texture);
			}

			return texture;
		}

		protected static void ClearTexture(Texture2D texture)
		{
			var width = texture.width;
			var height = texture.height;
			var emptyRow = new Color32[width]; // Automatically initialized to transparent
			for (var y = 0; y < height; y++)
			{
				texture.SetPixels32(0, y, width, 1, emptyRow);
			}
		}
	}
}
