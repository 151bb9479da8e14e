/*
 * Extension helpers that convert colours to and from hex strings, test brightness by weighted
 * luminance, and pick the palette entry nearest a colour by squared RGB distance.
 */
using System.Globalization;
using UnityEngine;

namespace Sydenor.Backend.Utils
{
    public static class ColorUtils
    {
        /// <summary>Reads "#RRGGBB" or "RRGGBBAA", with or without the leading '#'.</summary>
        public static Color FromHex(this string hex)
        {
            hex = hex.TrimStart('#');
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            // Six digits carry no alpha, so RGB is shifted up one byte and FF is added: "FF8000"
            // becomes 0xFF8000FF, which is fully opaque.
            if (hex.Length == 6) v = (v << 8) | 0xFF;
            return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
        }

        public static string ToHexRGB(this Color color) => ColorUtility.ToHtmlStringRGB(color);

        public static string ToHexRGBA(this Color color) => ToHexRGB(color) + ((Color32)color).a.ToString("X2");

        /// <summary>
        /// The comparison is strict, so a luminance of exactly 0.5 does not count as bright.
        /// </summary>
        public static bool IsBright(this Color color) => 0.299f * color.r + 0.587f * color.g + 0.114f * color.b > 0.5f;

        public static int IndexOfClosest(Color[] colors, Color color)
        {
            // An empty array returns -1. On equal distances the earlier index wins because the
            // test is strict, and alpha plays no part.
            int best = -1;
            float bestDistance = float.MaxValue;
            for (int i = 0; i < colors.Length; i++)
            {
                float dr = colors[i].r - color.r, dg = colors[i].g - color.g, db = colors[i].b - color.b;
                float distance = dr * dr + dg * dg + db * db;
                if (distance < bestDistance) { bestDistance = distance; best = i; }
            }
            return best;
        }
    }
}
