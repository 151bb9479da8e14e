/*
 * Holds the app's colours as static readonly Color fields built by Rgb from 24-bit hex values.
 * Translucent variants come either from WithAlpha on an opaque field or from passing alpha to Rgb
 * directly. Fields initialise in textual order within each class, so a field derived from another
 * must stay below it. Nested classes group tokens by where they are used, and each initialises on
 * its own.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Consts
{
    /// <summary>
    /// Colour palette: the plain colours of the older screens, the Workouts set and the Design3
    /// tokens, grouped the way the style sheets name them.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// The number suffix is alpha in percent: White5 is White at 0.05, and Black90 is Black at
        /// 0.9.
        /// </summary>
        public static readonly Color White = Rgb(0xFFFFFF);
        /// <summary>
        /// WithAlpha reads White, which is already set only because it sits above; moved below,
        /// these fields would copy default(Color), which is all zeros.
        /// </summary>
        public static readonly Color White0 = WithAlpha(White, 0f);
        public static readonly Color White5 = WithAlpha(White, 0.05f);
        public static readonly Color White8 = WithAlpha(White, 0.08f);
        public static readonly Color White10 = WithAlpha(White, 0.1f);
        public static readonly Color White15 = WithAlpha(White, 0.15f);
        public static readonly Color White20 = WithAlpha(White, 0.2f);
        public static readonly Color White25 = WithAlpha(White, 0.25f);
        public static readonly Color White40 = WithAlpha(White, 0.4f);
        public static readonly Color White50 = WithAlpha(White, 0.5f);
        public static readonly Color White60 = WithAlpha(White, 0.6f);
        public static readonly Color White70 = WithAlpha(White, 0.7f);
        public static readonly Color White80 = WithAlpha(White, 0.8f);
        /// <summary>
        /// Black0 through Black90 derive from this field in the same way the White set derives from
        /// White.
        /// </summary>
        public static readonly Color Black = Rgb(0x000000);
        public static readonly Color Black0 = WithAlpha(Black, 0f);
        public static readonly Color Black25 = WithAlpha(Black, 0.25f);
        public static readonly Color Black40 = WithAlpha(Black, 0.4f);
        public static readonly Color Black50 = WithAlpha(Black, 0.5f);
        public static readonly Color Black70 = WithAlpha(Black, 0.7f);
        public static readonly Color Black80 = WithAlpha(Black, 0.8f);
        public static readonly Color Black90 = WithAlpha(Black, 0.9f);
        /// <summary>
        /// The same value as Black0, built directly rather than from Black.
        /// </summary>
        public static readonly Color Clear = Rgb(0x000000, 0f);
        public static readonly Color Blue = Rgb(0x4FAAFF);
        public static readonly Color Blue25 = WithAlpha(Blue, 0.25f);
        public static readonly Color Yellow = Rgb(0xFCCD00);
        public static readonly Color Yellow8 = WithAlpha(Yellow, 0.08f);
        public static readonly Color Orange = Rgb(0xFF8A00);
        public static readonly Color DarkOrange = Rgb(0xE05A00);
        public static readonly Color Red = Rgb(0xD11638);
        public static readonly Color Green = Rgb(0x34D49C);
        public static readonly Color Purple = Rgb(0xC82CF5);
        public static readonly Color Pink = Rgb(0xFF5FA2);
        public static readonly Color Gray = Rgb(0x808080);
        public static readonly Color LightGray = Rgb(0xC8C8C8);
        public static readonly Color DarkGray = Rgb(0x404040);
        public static readonly Color VirtualPartnersBackgroundGray = Rgb(0x2A2D35);
        public static readonly Color Strava = Rgb(0xFC4C02);
        public static readonly Color SkinSand = Rgb(0xE8B98F);
        public static readonly Color SkinWarmBeige = Rgb(0xC68B5E);

        /// <summary>
        /// readonly fixes only the array reference, so an element written anywhere changes it for
        /// every reader. The first two entries copy SkinSand and SkinWarmBeige, which must be
        /// declared above this line or they would read as all zeros.
        /// </summary>
        public static readonly Color[] SkinColors = { SkinSand, SkinWarmBeige, Rgb(0xF1D0B5), Rgb(0x8D5524), Rgb(0x5C3A21) };

        /// <summary>
        /// Eight entries. All but the seventh repeat the hex values of Blue, Yellow, Purple, Green,
        /// Red, Orange and Pink as separate literals, so changing one of those fields leaves this
        /// array as it is.
        /// </summary>
        public static readonly Color[] RiderColors =
        {
            Rgb(0x4FAAFF), Rgb(0xFCCD00), Rgb(0xC82CF5), Rgb(0x34D49C), Rgb(0xD11638), Rgb(0xFF8A00), Rgb(0x00C7D9), Rgb(0xFF5FA2)
        };

        /// <summary>
        /// Replaces alpha rather than scaling it: WithAlpha(White50, 0.2f) gives alpha 0.2, not
        /// 0.1. As an extension method it can also be called as color.WithAlpha(0.3f).
        /// </summary>
        public static Color WithAlpha(this Color color, float alpha) => new Color(color.r, color.g, color.b, alpha);

        /// <summary>
        /// Takes bits 16–23 as red, 8–15 as green and 0–7 as blue, each divided by 255, so 0xFF8A00
        /// gives (1, 138/255 ≈ 0.541, 0). Bits above 23 are dropped, so alpha comes only from the
        /// parameter, which defaults to opaque.
        /// </summary>
        private static Color Rgb(int hex, float alpha = 1f) =>
            new Color(((hex >> 16) & 0xFF) / 255f, ((hex >> 8) & 0xFF) / 255f, (hex & 0xFF) / 255f, alpha);

        /// <summary>
        /// A separate set in which White and Black name these nested fields. This Black is not
        /// Colors.Black, so the WithAlpha calls here derive from the Workouts values.
        /// </summary>
        public static class Workouts
        {
            public static readonly Color White = Rgb(0xFFFFFF);
            public static readonly Color White8 = WithAlpha(White, 0.08f);
            public static readonly Color White16 = WithAlpha(White, 0.16f);
            public static readonly Color White24 = WithAlpha(White, 0.24f);
            public static readonly Color White40 = WithAlpha(White, 0.4f);
            public static readonly Color White64 = WithAlpha(White, 0.64f);
            public static readonly Color White80 = WithAlpha(White, 0.8f);
            public static readonly Color Black = Rgb(0x0B0C10);
            public static readonly Color Black0 = WithAlpha(Black, 0f);
            public static readonly Color Black16 = WithAlpha(Black, 0.16f);
            public static readonly Color Black40 = WithAlpha(Black, 0.4f);
            public static readonly Color Black48 = WithAlpha(Black, 0.48f);
            public static readonly Color Black72 = WithAlpha(Black, 0.72f);
            public static readonly Color Black80 = WithAlpha(Black, 0.8f);
            /// <summary>
            /// Here Background is a Color field, while Design3.Background is a class of colours.
            /// </summary>
            public static readonly Color Background = Rgb(0x14161C);
            public static readonly Color Surface = Rgb(0x1E2129);
            /// <summary>
            /// Derived from Background above it, under the same ordering rule.
            /// </summary>
            public static readonly Color TopBarBackground = WithAlpha(Background, 0.9f);
            public static readonly Color Light = Rgb(0xE6E8EE);
            public static readonly Color Jonquil = Rgb(0xFCCD00);
            public static readonly Color Malachite = Rgb(0x1ED760);
            public static readonly Color ImperialRed = Rgb(0xF0384A);
            public static readonly Color IndicationRed = Rgb(0xFF3B30);

            /// <summary>Effort colours from easy to hard; PowerGradientLocations holds their stops.</summary>
            public static readonly Color[] PowerGradient = { Rgb(0x4FAAFF), Rgb(0x34D49C), Rgb(0xFCCD00), Rgb(0xFF8A00), Rgb(0xF0384A) };
            /// <summary>
            /// A parallel array: entry i is the position of PowerGradient[i] on a 0–1 scale. Both
            /// arrays need the same length, and the stops must ascend; these five are evenly
            /// spaced.
            /// </summary>
            public static readonly float[] PowerGradientLocations = { 0f, 0.25f, 0.5f, 0.75f, 1f };
        }

        /// <summary>
        /// These tokens pass alpha straight to Rgb, so none of them depends on the order of other
        /// fields.
        /// </summary>
        public static class Design3
        {
            /// <summary>
            /// The Collection and LargeTile pairs each share their RGB and differ only in alpha, so
            /// a blend from 1 to 2 changes opacity alone.
            /// </summary>
            public static readonly Color CollectionOverlay1 = Rgb(0x0B0C10, 0f);
            public static readonly Color CollectionOverlay2 = Rgb(0x0B0C10, 0.8f);
            public static readonly Color CollectionShadow1 = Rgb(0x000000, 0f);
            public static readonly Color CollectionShadow2 = Rgb(0x000000, 0.6f);
            public static readonly Color LargeTileGradient1 = Rgb(0x0B0C10, 0f);
            public static readonly Color LargeTileGradient2 = Rgb(0x0B0C10, 0.9f);
            public static readonly Color SmallTileChallengeGradient = Rgb(0x0B0C10, 0.56f);
            /// <summary>
            /// Unlike the pairs above, the two skeleton tones differ in RGB and are both opaque.
            /// </summary>
            public static readonly Color LoadingSkeleton1 = Rgb(0x2A2D35);
            public static readonly Color LoadingSkeleton2 = Rgb(0x3A3E48);
            public static readonly Color WarmupDialogBackground = Rgb(0x14161C, 0.92f);
            /// <summary>
            /// Two-stop gradients; Medium ends on the value that Hard starts with, 0xFF8A00.
            /// </summary>
            public static readonly Color[] WorkoutGradientEasyColors = { Rgb(0x34D49C), Rgb(0x4FAAFF) };
            public static readonly Color[] WorkoutGradientMediumColors = { Rgb(0xFCCD00), Rgb(0xFF8A00) };
            public static readonly Color[] WorkoutGradientHardColors = { Rgb(0xFF8A00), Rgb(0xF0384A) };

            /// <summary>
            /// Nested Text, Icon and Background classes recur under Toast and Button. An
            /// unqualified name inside those classes resolves to the nearest one, so use the full
            /// path when another is meant.
            /// </summary>
            public static class Text
            {
                /// <summary>
                /// Default text is opaque white; Muted, Subtle and Disabled keep white and lower
                /// alpha to 0.72, 0.48 and 0.32.
                /// </summary>
                public static readonly Color Default = Rgb(0xFFFFFF);
                public static readonly Color Muted = Rgb(0xFFFFFF, 0.72f);
                public static readonly Color Subtle = Rgb(0xFFFFFF, 0.48f);
                public static readonly Color Disabled = Rgb(0xFFFFFF, 0.32f);
                public static readonly Color OnColor = Rgb(0x0B0C10);
                public static readonly Color Accent = Rgb(0xFCCD00);
                public static readonly Color Positive = Rgb(0x34D49C);
                public static readonly Color Negative = Rgb(0xF0384A);
                public static readonly Color Warning = Rgb(0xFF8A00);
            }

            public static class Icon
            {
                /// <summary>
                /// Icon tokens mirror the Text ones: Inactive and Muted match Subtle and Muted text
                /// in value.
                /// </summary>
                public static readonly Color Active = Rgb(0xFFFFFF);
                public static readonly Color Inactive = Rgb(0xFFFFFF, 0.48f);
                public static readonly Color Muted = Rgb(0xFFFFFF, 0.72f);
                public static readonly Color OnColor = Rgb(0x0B0C10);
                public static readonly Color Positive = Rgb(0x34D49C);
                public static readonly Color Negative = Rgb(0xF0384A);
                public static readonly Color Warning = Rgb(0xFF8A00);
            }

            public static class Background
            {
                /// <summary>
                /// Canvas, Default and Subtle repeat the Workouts Black, Background and Surface
                /// values as separate literals.
                /// </summary>
                public static readonly Color Canvas = Rgb(0x0B0C10);
                public static readonly Color Default = Rgb(0x14161C);
                public static readonly Color Subtle = Rgb(0x1E2129);
                public static readonly Color Inset = Rgb(0x07080B);
                public static readonly Color Notice = Rgb(0x2A2D35);
                /// <summary>
                /// Overlay and OverlayDialog share the RGB of Canvas and differ only in alpha.
                /// </summary>
                public static readonly Color Overlay = Rgb(0x0B0C10, 0.72f);
                public static readonly Color OverlayDialog = Rgb(0x0B0C10, 0.88f);
            }

            public static class Border
            {
                public static readonly Color Default = Rgb(0xFFFFFF, 0.16f);
                public static readonly Color Secondary = Rgb(0xFFFFFF, 0.08f);
                public static readonly Color Informative = Rgb(0x4FAAFF);
            }

            public static class Link
            {
                public static readonly Color Rest = Rgb(0x4FAAFF);
            }

            public static class Difficulty
            {
                /// <summary>
                /// These match the Text Positive, Accent and Negative values.
                /// </summary>
                public static readonly Color Easy = Rgb(0x34D49C);
                public static readonly Color Medium = Rgb(0xFCCD00);
                public static readonly Color Hard = Rgb(0xF0384A);
            }

            public static class Semantic
            {
                public static readonly Color Positive700 = Rgb(0x1FA877);
                public static readonly Color Positive800 = Rgb(0x17805B);
                public static readonly Color Secondary700 = Rgb(0x3B3F4A);
            }

            public static class Toggle
            {
                /// <summary>
                /// On and Off each set a fill and a handle; only BackgroundOff is translucent.
                /// </summary>
                public static readonly Color BackgroundOn = Rgb(0xFCCD00);
                public static readonly Color BackgroundOff = Rgb(0xFFFFFF, 0.24f);
                public static readonly Color HandleOn = Rgb(0x0B0C10);
                public static readonly Color HandleOff = Rgb(0xFFFFFF);
            }

            public static class Toast
            {
                public static class Background
                {
                    public static readonly Color Default = Rgb(0x1E2129);
                }

                public static class Text
                {
                    public static readonly Color Default = Rgb(0xFFFFFF);
                    public static readonly Color Positive = Rgb(0x34D49C);
                    public static readonly Color Informative = Rgb(0x4FAAFF);
                    public static readonly Color Warning = Rgb(0xFF8A00);
                    public static readonly Color Negative = Rgb(0xF0384A);
                }

                public static class Icon
                {
                    public static readonly Color Active = Rgb(0xFFFFFF);
                    public static readonly Color Positive = Rgb(0x34D49C);
                    public static readonly Color Informative = Rgb(0x4FAAFF);
                    public static readonly Color Warning = Rgb(0xFF8A00);
                    public static readonly Color Negative = Rgb(0xF0384A);
                }
            }

            public static class Button
            {
                public static class Accent
                {
                    public static class Icon
                    {
                        /// <summary>
                        /// Inactive keeps the RGB of Default at 0.48 alpha, for both icon and text.
                        /// </summary>
                        public static readonly Color Default = Rgb(0x0B0C10);
                        public static readonly Color Inactive = Rgb(0x0B0C10, 0.48f);
                    }

                    public static class Text
                    {
                        public static readonly Color Default = Rgb(0x0B0C10);
                        public static readonly Color Inactive = Rgb(0x0B0C10, 0.48f);
                    }
                }

                public static class Secondary
                {
                    public static class Background
                    {
                        public static readonly Color Rest = Rgb(0xFFFFFF, 0.16f);
                        public static readonly Color Hover = Rgb(0xFFFFFF, 0.24f);
                    }
                }

                public static class Tertiary
                {
                    public static class Background
                    {
                        public static readonly Color Hover = Rgb(0xFFFFFF, 0.08f);
                    }

                    public static class Border
                    {
                        public static readonly Color Rest = Rgb(0xFFFFFF, 0.32f);
                    }
                }
            }

            public static class Workout
            {
                /// <summary>
                /// Seven zone colours; an index outside 0 to 6 throws IndexOutOfRangeException, and
                /// the array is shared like the others.
                /// </summary>
                public static class Segments
                {
                    /// <summary>Power zone colours, lowest zone first.</summary>
                    public static readonly Color[] Zones =
                    {
                        Rgb(0x9EA3AE), Rgb(0x4FAAFF), Rgb(0x34D49C), Rgb(0xFCCD00), Rgb(0xFF8A00), Rgb(0xF0384A), Rgb(0xC82CF5)
                    };
                }
            }

            /// <summary>
            /// Named palette colours that carry no meaning of their own; each has a Default tone
            /// and, where the designs need them, lighter or darker ones.
            /// </summary>
            public static class NonContextual
            {
                /// <summary>
                /// Muted and Subtle reuse the RGB of Default at 0.72 and 0.24 alpha. Surface is a
                /// separate opaque value, not derived from Default.
                /// </summary>
                public static class JonquilYellow
                {
                    public static readonly Color Default = Rgb(0xFCCD00);
                    public static readonly Color Muted = Rgb(0xFCCD00, 0.72f);
                    public static readonly Color Subtle = Rgb(0xFCCD00, 0.24f);
                    public static readonly Color Surface = Rgb(0x3A3214);
                }

                public static class Eucalyptus
                {
                    public static readonly Color Default = Rgb(0x34D49C);
                    public static readonly Color Muted = Rgb(0x34D49C, 0.72f);
                }

                public static class DarkInkBlue
                {
                    public static readonly Color Default = Rgb(0x14213D);
                }

                public static class ElectricIndigo
                {
                    public static readonly Color Default = Rgb(0x6A3BFF);
                    public static readonly Color Subtle = Rgb(0x6A3BFF, 0.24f);
                }

                /// <summary>
                /// Indicator is its own opaque value rather than an alpha variant of Default.
                /// </summary>
                public static class ElectricViolet
                {
                    /// <summary>
                    /// The same hex as the outer Purple. Eucalyptus, CrimsonRed, JeansBlue and
                    /// Orange likewise repeat Green, Red, Blue and Orange as separate literals, so
                    /// a change to one leaves the other as it is.
                    /// </summary>
                    public static readonly Color Default = Rgb(0xC82CF5);
                    public static readonly Color Indicator = Rgb(0xDA6BFA);
                }

                public static class DeepIndigo
                {
                    public static readonly Color Default = Rgb(0x2B1B6B);
                    public static readonly Color Dark = Rgb(0x1A1042);
                }

                public static class CrimsonRed
                {
                    public static readonly Color Default = Rgb(0xD11638);
                }

                public static class JeansBlue
                {
                    public static readonly Color Default = Rgb(0x4FAAFF);
                    public static readonly Color Muted = Rgb(0x4FAAFF, 0.72f);
                }

                public static class Orange
                {
                    public static readonly Color Default = Rgb(0xFF8A00);
                }

                /// <summary>
                /// Defines only a Muted tone, with no Default.
                /// </summary>
                public static class PlatinumGray
                {
                    public static readonly Color Muted = Rgb(0xE5E4E2, 0.72f);
                }
            }
        }
    }
}
