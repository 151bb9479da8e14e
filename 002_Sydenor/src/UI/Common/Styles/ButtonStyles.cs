/*
 * Builds most presets from a shared colour set plus Make, for pill-shaped buttons sized by a
 * height constant, or Round, for round icon buttons; a few presets are built by hand. The colour
 * sets are also expression-bodied, so every preset read constructs new ButtonColors and
 * StateColors as well, except ClearState, which is one shared instance. Nested classes group
 * presets by role and offer size steps, and some entries are aliases that return another preset's
 * result.
 */
using Sydenor.UI.Common.Buttons;
using UnityEngine;
using D3 = Sydenor.UI.Common.Consts.Colors.Design3;

namespace Sydenor.UI.Common.Styles
{
	/// <summary>
	/// Design3 button presets by role (Accent, Secondary, Tertiary, …) and size. Each preset is an
	/// expression-bodied property, so every read builds a fresh ButtonStyle.
	/// </summary>
	public static class ButtonStyles
	{
		/// <summary>
		/// Height steps; Make and Round derive the corner radius from these as half the height, and
		/// Make derives the inset the same way.
		/// </summary>
		private const float SmallHeight = 40f;
		private const float MediumHeight = 48f;
		private const float LargeHeight = 56f;
		private const float XLargeHeight = 64f;
		private const float XXLargeHeight = 72f;
		private const float JumboHeight = 88f;
		/// <summary>
		/// Only presets using TertiaryColors pass this border width; all the others keep 0.
		/// </summary>
		private const float BorderSize = 2f;

		/// <summary>
		/// One StateColors built from a single transparent colour and shared by every colour set
		/// that uses it.
		/// </summary>
		private static readonly StateColors ClearState = new StateColors(Color.clear);

		private static ButtonColors AccentColors => new ButtonColors(
			new StateColors(D3.NonContextual.JonquilYellow.Default, D3.NonContextual.JonquilYellow.Muted), ClearState,
			new StateColors(D3.Button.Accent.Text.Default), new StateColors(D3.Button.Accent.Icon.Default));

		private static ButtonColors SecondaryColors => new ButtonColors(
			new StateColors(D3.Button.Secondary.Background.Rest, D3.Button.Secondary.Background.Hover), ClearState,
			new StateColors(D3.Text.Default), new StateColors(D3.Icon.Active));

		/// <summary>
		/// The only shared set whose second argument is not ClearState, which pairs with the
		/// BorderSize that the presets using it pass.
		/// </summary>
		private static ButtonColors TertiaryColors => new ButtonColors(
			new StateColors(Color.clear, D3.Button.Tertiary.Background.Hover),
			new StateColors(D3.Button.Tertiary.Border.Rest, D3.Text.Default),
			new StateColors(D3.Text.Default), new StateColors(D3.Icon.Active));

		private static ButtonColors TextColors => new ButtonColors(ClearState, ClearState,
			new StateColors(D3.Text.Default, D3.Text.Muted), new StateColors(D3.Icon.Active, D3.Icon.Muted));

		private static ButtonColors LinkColors => new ButtonColors(ClearState, ClearState,
			new StateColors(D3.Link.Rest, D3.Text.Default), new StateColors(D3.Link.Rest, D3.Icon.Active));

		/// <summary>
		/// Corner radius and inset are both half the height and the gap is 8, so a Medium button 48
		/// high gets radius 24 and inset 24. A null layout means IconLeftOfText; the LayoutType
		/// values convert implicitly to SimpleButtonLayout.
		/// </summary>
		private static ButtonStyle Make(LabelStyle label, ButtonColors colors, float height, float iconSize, float borderSize = 0f,
			SimpleButtonLayout layout = null) =>
			new ButtonStyle(label, colors, layout ?? SimpleButtonLayout.LayoutType.IconLeftOfText, height, height / 2f, 8f, iconSize,
				borderSize, height / 2f);

		/// <summary>
		/// No label style, zero gap and inset, and a radius of half the side; e.g. size 56 gives
		/// radius 28, with the icon size passed separately.
		/// </summary>
		private static ButtonStyle Round(ButtonColors colors, float size, float iconSize, float borderSize = 0f) =>
			new ButtonStyle(null, colors, RoundIconLayout(size), size, size / 2f, 0f, iconSize, borderSize, 0f);

		/// <summary>
		/// A square of the given size with the icon in its centre and the label hidden.
		/// </summary>
		public static SimpleButtonLayout RoundIconLayout(float size) => new SimpleButtonLayout(
			(button, image, label) =>
			{
				// The label may be absent; when it is present, it is switched off rather than laid
				// out.
				if (label != null)
				{
					label.Active = false;
				}

				if (image != null)
				{
					// Centres the icon in the square, e.g. at (28, 28) for size 56.
					image.Center = new Vector2(size, size) / 2f;
				}
			},
			(button, image, label) => new Vector2(size, size));

		/// <summary>
		/// A borderless icon button of the given width.
		/// </summary>
		public static ButtonStyle IconOnly(float width) =>
			new ButtonStyle(null, TextColors, SimpleButtonLayout.LayoutType.IconOnly, width, width / 2f, 0f, 32f, 0f, 0f, width);

		/// <summary>
		/// With then sets the inset to 0 and the layout to TextOnly; height 48, radius 24 and the
		/// rest stay as Make set them.
		/// </summary>
		public static ButtonStyle TextButton => Make(LabelStyles.Buttons.Medium, TextColors, MediumHeight, 24f)
			.With(inset: 0f, layout: SimpleButtonLayout.LayoutType.TextOnly);

		public static ButtonStyle TextLinkButton => Make(LabelStyles.Buttons.Medium, LinkColors, MediumHeight, 24f)
			.With(inset: 0f, layout: SimpleButtonLayout.LayoutType.TextOnly);

		public static ButtonStyle PageViewButton => Make(LabelStyles.Buttons.Large, SecondaryColors, LargeHeight, 32f);

		/// <summary>
		/// Jumbo size 88: radius 44 with a 40 icon.
		/// </summary>
		public static ButtonStyle VideoButton => Round(SecondaryColors, JumboHeight, 40f);

		public static ButtonStyle CompAppDownloadButton => Make(LabelStyles.Buttons.Small, SecondaryColors, SmallHeight, 24f);

		public static ButtonStyle SearchBarClearIcon => Round(TextColors, MediumHeight, 24f);

		/// <summary>
		/// Outlined like the Tertiary presets, with the icon after the text.
		/// </summary>
		public static ButtonStyle SortDropdown => Make(LabelStyles.Buttons.Filter, TertiaryColors, LargeHeight, 24f, BorderSize,
			SimpleButtonLayout.LayoutType.IconRightOfText);

		public static ButtonStyle ToastCloseIcon => Round(TextColors, SmallHeight, 24f);

		/// <summary>
		/// Icon size grows with each height step: 20, 24, 28, 32 and 40 for heights 40 to 88.
		/// </summary>
		public static class Accent
		{
			public static ButtonStyle Small => Make(LabelStyles.Buttons.Small, AccentColors, SmallHeight, 20f);
			public static ButtonStyle Medium => Make(LabelStyles.Buttons.Medium, AccentColors, MediumHeight, 24f);
			public static ButtonStyle Large => Make(LabelStyles.Buttons.Large, AccentColors, LargeHeight, 28f);
			public static ButtonStyle XLarge => Make(LabelStyles.Buttons.XLarge, AccentColors, XLargeHeight, 32f);
			public static ButtonStyle Jumbo => Make(LabelStyles.Buttons.Jumbo, AccentColors, JumboHeight, 40f);
		}

		public static class Secondary
		{
			public static ButtonStyle Medium => Make(LabelStyles.Buttons.Medium, SecondaryColors, MediumHeight, 24f);
			public static ButtonStyle Large => Make(LabelStyles.Buttons.Large, SecondaryColors, LargeHeight, 28f);
			public static ButtonStyle XLarge => Make(LabelStyles.Buttons.XLarge, SecondaryColors, XLargeHeight, 32f);
			public static ButtonStyle Jumbo => Make(LabelStyles.Buttons.Jumbo, SecondaryColors, JumboHeight, 40f);
			public static ButtonStyle LargeRoundIcon => Round(SecondaryColors, LargeHeight, 28f);
			public static ButtonStyle XLargeRoundIcon => Round(SecondaryColors, XLargeHeight, 32f);
		}

		public static class Tertiary
		{
			public static ButtonStyle Medium => Make(LabelStyles.Buttons.Medium, TertiaryColors, MediumHeight, 24f, BorderSize);
			public static ButtonStyle Large => Make(LabelStyles.Buttons.Large, TertiaryColors, LargeHeight, 28f, BorderSize);
			public static ButtonStyle XLarge => Make(LabelStyles.Buttons.XLarge, TertiaryColors, XLargeHeight, 32f, BorderSize);
			/// <summary>
			/// The only preset on the 72 step.
			/// </summary>
			public static ButtonStyle XXLarge => Make(LabelStyles.Buttons.XxLarge, TertiaryColors, XXLargeHeight, 36f, BorderSize);
			public static ButtonStyle LargeRoundIcon => Round(TertiaryColors, LargeHeight, 28f, BorderSize);
			public static ButtonStyle XLargeRoundIcon => Round(TertiaryColors, XLargeHeight, 32f, BorderSize);
			/// <summary>
			/// The 0f border is passed only to reach the layout argument; the preset stays
			/// borderless.
			/// </summary>
			public static ButtonStyle LargeHyperlink => Make(LabelStyles.Buttons.Large, LinkColors, LargeHeight, 28f, 0f,
				SimpleButtonLayout.LayoutType.IconRightOfText);
			public static ButtonStyle XLargeHyperlink => Make(LabelStyles.Buttons.XLarge, LinkColors, XLargeHeight, 32f, 0f,
				SimpleButtonLayout.LayoutType.IconRightOfText);
		}

		public static class Destructive
		{
			/// <summary>
			/// Builds its colours inline instead of from a shared set, in the same four-argument
			/// shape as SecondaryColors.
			/// </summary>
			public static ButtonStyle XLarge => Make(LabelStyles.Buttons.XLarge, new ButtonColors(
				new StateColors(D3.NonContextual.CrimsonRed.Default, D3.Text.Negative), ClearState,
				new StateColors(D3.Text.Default), new StateColors(D3.Icon.Active)), XLargeHeight, 32f);
		}

		public static class Close
		{
			/// <summary>
			/// Both Close presets are 56-high round icons that differ only in their inline colours.
			/// </summary>
			public static ButtonStyle LargeDark => Round(new ButtonColors(
				new StateColors(D3.Background.Overlay, D3.Background.Subtle), ClearState,
				new StateColors(D3.Text.Default), new StateColors(D3.Icon.Active)), LargeHeight, 28f);

			public static ButtonStyle LargeLight => Round(new ButtonColors(
				new StateColors(D3.Text.Default, D3.Text.Muted), ClearState,
				new StateColors(D3.Text.OnColor), new StateColors(D3.Icon.OnColor)), LargeHeight, 28f);
		}

		public static class Selectable
		{
			public static ButtonStyle On => Make(LabelStyles.Buttons.Filter, AccentColors, LargeHeight, 24f);
			public static ButtonStyle Off => Make(LabelStyles.Buttons.Filter, TertiaryColors, LargeHeight, 24f, BorderSize);
		}

		public static class SortSettings
		{
			/// <summary>
			/// Aliases: each read goes through Selectable.On or Off and so builds a new style.
			/// </summary>
			public static ButtonStyle Active => Selectable.On;
			public static ButtonStyle Inactive => Selectable.Off;
		}

		public static class Notification
		{
			public static ButtonStyle TeaserButton => Make(LabelStyles.Buttons.Small, SecondaryColors, SmallHeight, 20f, 0f,
				SimpleButtonLayout.LayoutType.IconRightOfText);
			/// <summary>
			/// Same as Tertiary.LargeHyperlink, built afresh on every read.
			/// </summary>
			public static ButtonStyle ActionsExtraLinkButton => Tertiary.LargeHyperlink;
		}

		public static class ExtendedContentMenu
		{
			/// <summary>
			/// Same values as Secondary.Large.
			/// </summary>
			public static ButtonStyle Primary => Make(LabelStyles.Buttons.Large, SecondaryColors, LargeHeight, 28f);
		}
	}
}
