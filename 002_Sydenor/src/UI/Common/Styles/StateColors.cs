/*
 * Holds rest and hover colors; the one-argument constructor uses the same color for both.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Styles
{
	public class StateColors
	{
		public StateColors(Color color)
		{
			Rest = Hover = color;
		}

		public StateColors(Color rest, Color hover)
		{
			Rest = rest;
			Hover = hover;
		}

		public Color Rest { get; }

		public Color Hover { get; }
	}
}
