using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.Common.Styles
{
	/// <summary>
	/// Immutable description of a Design3 input field: height, inner inset, colours and label style.
	/// </summary>
	public class InputFieldStyle
	{
		public InputFieldStyle(float height, float inset, Color backgroundColor, LabelStyle labelStyle, Color textColor,
			Color placeholderColor, int caretWidth)
		{
			Height = height;
			Inset = inset;
			BackgroundColor = backgroundColor;
			LabelStyle = labelStyle;
			TextColor = textColor;
			PlaceholderColor = placeholderColor;
			CaretWidth = caretWidth;
		}

		public float Height { get; }

		public float Inset { get; }

		public Color BackgroundColor { get; }

		public LabelStyle LabelStyle { get; }

		public Color TextColor { get; }

		public Color PlaceholderColor { get; }

		public int CaretWidth { get; }
	}

	public static class InputFieldStyles
	{
		public static InputFieldStyle NormalBold => new InputFieldStyle(88f, 24f, Colors.Design3.Background.Default,
			LabelStyles.Text24Bold, Colors.Design3.Text.Default, Colors.Design3.Text.Subtle, 2);

		public static InputFieldStyle CompactBold => new InputFieldStyle(64f, 16f, Colors.Design3.Background.Default,
			LabelStyles.Text20Bold, Colors.Design3.Text.Default, Colors.Design3.Text.Subtle, 2);

		// The search bar's field has the normal size, the side panel's the compact one.
		public static InputFieldStyle Large => NormalBold;

		public static InputFieldStyle SidePanel => CompactBold;
	}
}
