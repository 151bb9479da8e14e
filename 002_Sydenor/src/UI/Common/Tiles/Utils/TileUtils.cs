/*
 * Maps tile tags to branding logo textures. IsBrandingTag recognises the branding prefix, and
 * three known tags resolve to textures loaded from Resources.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Tiles.Utils {
    public class TileUtils {
        public static bool IsBrandingTag(string tag) {
            return tag.StartsWith("branding-");
        }

        public static Texture2D TryGetBrandingLogo(string tag) {
            if (string.IsNullOrEmpty(tag)) return null;
            string path = tag switch {
                "branding-ironman" => "Images/Design3/Tiles/icon-branding-ironman",
                "branding-la-vuelta" => "Images/Design3/Tiles/icon-branding-la-vuelta",
                "branding-challenge-family" => "Images/Design3/Tiles/icon-branding-challenge-family",
                _ => null
            };
            // A null or empty tag and an unknown tag both return null without touching Resources.
            if (path == null) return null;
            return Resources.Load<Texture2D>(path);
        }
    }
}
