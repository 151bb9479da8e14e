/*
 * Carries the label style, colours, layout and numeric measures of one button in get-only
 * properties fixed at construction; MinWidth is the only optional measure and defaults to 0.
 */
using Sydenor.UI.Common.Buttons;

namespace Sydenor.UI.Common.Styles
{
	/// <summary>
	/// Immutable description of a Design3 button: label, colours, layout and measures. Adjust a
	/// copy through With.
	/// </summary>
	public class ButtonStyle
	{
		public ButtonStyle(LabelStyle labelStyle, ButtonColors buttonColors, SimpleButtonLayout buttonLayout, float height,
			float cornerRadius, float space, float iconSize, float borderSize, float inset, float minWidth = 0f)
		{
			LabelStyle = labelStyle;
			ButtonColors = buttonColors;
			ButtonLayout = buttonLayout;
			Height = height;
			CornerRadius = cornerRadius;
			Space = space;
			IconSize = iconSize;
			BorderSize = borderSize;
			Inset = inset;
			MinWidth = minWidth;
		}

		public LabelStyle LabelStyle { get; }

		public ButtonColors ButtonColors { get; }

		public SimpleButtonLayout ButtonLayout { get; }

		public float Height { get; }

		public float CornerRadius { get; }

		public float Space { get; }

		public float IconSize { get; }

		public float BorderSize { get; }

		public float Inset { get; }

		public float MinWidth { get; }

		/// <summary>
		/// Every argument left null keeps this style's value.
		/// </summary>
		public ButtonStyle With(LabelStyle labelStyle = null, ButtonColors buttonColors = null, SimpleButtonLayout layout = null,
			float? height = null, float? cornerRadius = null, float? space = null, float? iconSize = null, float? borderSize = null,
			float? inset = null, float? minWidth = null)
		{
			// Each override is applied through ??, so With can't clear a reference to null. Called
			// with no arguments, it returns a copy with equal values. Example: style.With(inset:
			// 0f) keeps everything except Inset.
			return new ButtonStyle(labelStyle ?? LabelStyle, buttonColors ?? ButtonColors, layout ?? ButtonLayout,
				height ?? Height, cornerRadius ?? CornerRadius, space ?? Space, iconSize ?? IconSize,
				borderSize ?? BorderSize, inset ?? Inset, minWidth ?? MinWidth);
		}
	}
}
