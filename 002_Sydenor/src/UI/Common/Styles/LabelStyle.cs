/*
 * Defines text styles as immutable values: a font asset, a size, TextMeshPro font style flags, an
 * anchor and character spacing. LabelStyle is filled in its constructor and never changed
 * afterwards, so variants come from With, which returns a new instance. LabelStyles and its nested
 * Buttons class expose the named presets, each a property that builds a fresh LabelStyle on every
 * read rather than a shared field. Top-level preset names contain the point size that is passed
 * in.
 */
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.Styles
{
	/// <summary>
	/// Immutable: every property is get-only and set once in the constructor, so handing one
	/// instance to several labels cannot leak changes between them.
	/// </summary>
	public class LabelStyle
	{
		public TMP_FontAsset Font { get; }

		public float FontSize { get; }

		public FontStyles FontStyle { get; }

		public TextAnchor Alignment { get; }
		
		public float CharacterSpacing { get; }

		/// <summary>
		/// Only font and size are required; omitted arguments give FontStyles.Normal, a MiddleLeft
		/// anchor and zero character spacing, which most presets below rely on.
		/// </summary>
		public LabelStyle(TMP_FontAsset font, float fontSize, FontStyles fontStyle = FontStyles.Normal, TextAnchor alignment = TextAnchor.MiddleLeft, float characterSpacing = 0f)
		{
			Font = font;
			FontSize = fontSize;
			FontStyle = fontStyle;
			Alignment = alignment;
			CharacterSpacing = characterSpacing;
		}
		
		/// <summary>
		/// Copies this style, replacing only the arguments that are non-null; e.g.
		/// Text24Bold.With(fontSize: 32) keeps the DoubleBold600 font, Normal style and MiddleLeft
		/// anchor and changes only the size. Because null means keep, With cannot set Font to null,
		/// while value-type arguments such as FontStyles.Normal do replace the current value since
		/// they arrive wrapped in nullables.
		/// </summary>
		public LabelStyle With(TMP_FontAsset font = null, float? fontSize = null, FontStyles? fontStyle = null, TextAnchor? alignment = null, float? characterSpacing = null)
		{
			return new LabelStyle(
				font ?? Font,
				fontSize ?? FontSize,
				fontStyle ?? FontStyle,
				alignment ?? Alignment,
				characterSpacing ?? CharacterSpacing
			);
		}
	}
	
	/// <summary>
	/// Each preset is an expression-bodied property, so every read allocates a new LabelStyle and a
	/// caller may hold or derive from it without affecting other users.
	/// </summary>
	public static class LabelStyles
	{
		/// <summary>
		/// Display presets use the ExtraBoldItalic800 heading font with the UpperCase flag; only
		/// Display220 sets a MiddleCenter anchor, the rest keep MiddleLeft.
		/// </summary>
		public static LabelStyle Display220 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.ExtraBoldItalic800,
			220,
			FontStyles.UpperCase,
			TextAnchor.MiddleCenter);
		
		public static LabelStyle Display96 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.ExtraBoldItalic800,
			96,
			FontStyles.UpperCase);
		
		public static LabelStyle Display84 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.ExtraBoldItalic800,
			84,
			FontStyles.UpperCase);
		
		public static LabelStyle Display72 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.ExtraBoldItalic800,
			72,
			FontStyles.UpperCase);

		public static LabelStyle Display60 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.ExtraBoldItalic800,
			60,
			FontStyles.UpperCase);

		public static LabelStyle Display48 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.ExtraBoldItalic800,
			48,
			FontStyles.UpperCase);

		public static LabelStyle Display40 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.ExtraBoldItalic800,
			40,
			FontStyles.UpperCase);

		public static LabelStyle Display32 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.ExtraBoldItalic800,
			32,
			FontStyles.UpperCase);

		public static LabelStyle Display28 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.ExtraBoldItalic800,
			28,
			FontStyles.UpperCase);

		/// <summary>
		/// Title and Text presets choose among three weights of one family: plain names use
		/// DoubleRegular500, Bold names DoubleBold600 and ExtraBold names DoubleExtraBold700, all
		/// anchored MiddleLeft with Normal style unless the name says Upper. Text120 is the
		/// exception, using DoubleExtraBold700 with no weight in its name and a MiddleCenter
		/// anchor.
		/// </summary>
		public static LabelStyle Title40 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleRegular500,
			40);

		public static LabelStyle Title40Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			40);
		
		public static LabelStyle Text32ExtraBold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			32);

		public static LabelStyle Text40ExtraBold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			40);
		
		public static LabelStyle Text64ExtraBold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			64);
		
		public static LabelStyle Title32ExtraBold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			32);
		
		public static LabelStyle Text32Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			32);
		
		public static LabelStyle Text28 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleRegular500,
			28);
		
		public static LabelStyle Text28Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			28);
		
		public static LabelStyle Text28ExtraBold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			28);
		
		public static LabelStyle Text24Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			24);
		
		public static LabelStyle Text24ExtraBold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			24);
		
		public static LabelStyle Text22Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			22);
		
		public static LabelStyle Text22ExtraBold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			22);
		
		public static LabelStyle Text18ExtraBold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			18);
		
		public static LabelStyle Text56ExtraBoldUppercase => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			56,
			FontStyles.UpperCase);
		
		public static LabelStyle Text24 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleRegular500,
			24);
		
		public static LabelStyle Text14 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleRegular500,
			14);
		
		public static LabelStyle Text14Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			14);
		
		public static LabelStyle Text12Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			12);

		public static LabelStyle Text12 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleRegular500,
			12);

		public static LabelStyle Text20 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleRegular500,
			20);

		public static LabelStyle Text20Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			20);

		public static LabelStyle Text20BoldUpper => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			20,
			FontStyles.UpperCase);

		public static LabelStyle Text20ExtraBold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			20);
		
		public static LabelStyle Text20ExtraBoldUpper => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			20,
			FontStyles.UpperCase);

		public static LabelStyle Text18Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			18);

		public static LabelStyle Text16 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleRegular500,
			16);

		public static LabelStyle Text16Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			16);
		
		public static LabelStyle Text16ExtraBoldUpper => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			16,
			FontStyles.UpperCase);

		/// <summary>
		/// Uppercase presets add letter spacing on top of the UpperCase flag: 8 for sizes 28 down
		/// to 20 and 6 for size 16; Uppercase16Bold differs, using DoubleBold600 and no extra
		/// spacing.
		/// </summary>
		public static LabelStyle Uppercase28 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			28,
			FontStyles.UpperCase,
			characterSpacing: 8f);
		
		public static LabelStyle Uppercase24 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			24,
			FontStyles.UpperCase,
			characterSpacing: 8f);
		
		public static LabelStyle Uppercase22 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			22,
			FontStyles.UpperCase,
			characterSpacing: 8f);
		
		public static LabelStyle Uppercase20 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			20,
			FontStyles.UpperCase,
			characterSpacing: 8f);
		
		public static LabelStyle Uppercase16 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			16,
			FontStyles.UpperCase,
			characterSpacing: 6f);
		
		public static LabelStyle Uppercase16Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			16,
			FontStyles.UpperCase);

		public static LabelStyle Text120 => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
			120,
			FontStyles.Normal,
			TextAnchor.MiddleCenter);

		public static LabelStyle Text36Bold => new LabelStyle(
			Consts.Fonts.Design3.HeadingPro.DoubleBold600,
			36);

		/// <summary>
		/// Presets for button captions, named by button size rather than point size; Small through
		/// Jumbo are centered uppercase DoubleExtraBold700, with Small at 20, Medium, Large and
		/// XLarge sharing 24, and XxLarge and Jumbo sharing 28.
		/// </summary>
		public static class Buttons
		{
			public static LabelStyle Small => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
				20,
				FontStyles.UpperCase,
				TextAnchor.MiddleCenter);

			public static LabelStyle Medium => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
				24,
				FontStyles.UpperCase,
				TextAnchor.MiddleCenter);

			public static LabelStyle Large => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
				24,
				FontStyles.UpperCase,
				TextAnchor.MiddleCenter);

			public static LabelStyle XLarge => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
				24,
				FontStyles.UpperCase,
				TextAnchor.MiddleCenter);

			public static LabelStyle XxLarge => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
				28,
				FontStyles.UpperCase,
				TextAnchor.MiddleCenter);

			public static LabelStyle Jumbo => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
				28,
				FontStyles.UpperCase,
				TextAnchor.MiddleCenter);

			/// <summary>
			/// The remaining button presets keep the default MiddleLeft anchor, and only News and
			/// TeaserAction add the UpperCase flag.
			/// </summary>
			public static LabelStyle Filter => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleBold600,
				24);

			public static LabelStyle Text => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleBold600,
				24);

			public static LabelStyle TextLink => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleRegular500,
				24);

			/// <summary>
			/// TextLinkBold differs from TextLink in both weight and size: DoubleExtraBold700 at 20
			/// against DoubleRegular500 at 24.
			/// </summary>
			public static LabelStyle TextLinkBold => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
				20);

			public static LabelStyle News => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
				16,
				FontStyles.UpperCase);
			
			public static LabelStyle TeaserAction => new LabelStyle(
				Consts.Fonts.Design3.HeadingPro.DoubleExtraBold700,
				24,
				FontStyles.UpperCase);
		}
	}
}
