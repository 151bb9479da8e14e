/*
 * Derives switch sizes from width and inset: the handle is half the width and the height adds the
 * inset on both sides, so Medium (80, 4) gives a 40 handle and a 48 height.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Styles
{
	public class SwitchStyle
	{
		public float Width { get; }

		public float Height { get; }

		public float HandleInset { get; }

		public float HandleSize { get; }

		public SwitchStyle(float width, float handleInset)
		{
			Width = width;
			HandleSize = width * 0.5f;
			HandleInset = handleInset;
			Height = HandleSize + 2f * handleInset;
		}
	}

	public static class SwitchStyles
	{
		public static SwitchStyle Small = new SwitchStyle(40, 2);
		public static SwitchStyle Medium = new SwitchStyle(80, 4);
		public static SwitchStyle Large = new SwitchStyle(112, 4);
	}
}
