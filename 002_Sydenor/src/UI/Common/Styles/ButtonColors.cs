using UnityEngine;

namespace Sydenor.UI.Common.Styles
{
	/// <summary>
	/// Rest and hover colours of each part of a button; the spinner keeps one colour, the text's
	/// rest colour unless given.
	/// </summary>
	public class ButtonColors
	{
		public ButtonColors(StateColors background, StateColors border, StateColors text, StateColors icon, Color? spinner = null)
		{
			Background = background;
			Border = border;
			Text = text;
			Icon = icon;
			Spinner = spinner ?? text.Rest;
		}

		public StateColors Background { get; }

		public StateColors Border { get; }

		public StateColors Text { get; }

		public StateColors Icon { get; }

		public Color Spinner { get; }

		/// <summary>
		/// Every argument left null keeps this set's value.
		/// </summary>
		public ButtonColors With(StateColors background = null, StateColors border = null, StateColors text = null, StateColors icon = null, Color? spinner = null)
		{
			return new ButtonColors(background ?? Background, border ?? Border, text ?? Text, icon ?? Icon, spinner ?? Spinner);
		}
	}
}
