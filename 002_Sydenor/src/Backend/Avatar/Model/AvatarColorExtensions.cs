using Sydenor.Backend.Utils;
using UnityEngine;

namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>Avatar part colours travel as hex strings ("rrggbb", no '#').</summary>
    public static class AvatarColorExtensions
    {
        public static Color ToUnityColor(this string color) => color.FromHex();

        public static string ToUnityColorString(this Color color) => color.ToHexRGB().ToLowerInvariant();
    }
}
