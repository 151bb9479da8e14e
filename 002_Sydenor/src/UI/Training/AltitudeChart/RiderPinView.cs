/*
 * Supplies a smaller pin, a smaller icon and a larger icon inset than the main rider's pin, for
 * the base class to lay out.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class RiderPinView : RiderPinViewBase
    {
        private const int width = 30;
        private const int height = 35;
        
        private const int iconWidth = 18;
        private const int iconHeight = 18;
        private const int iconInset = 6;

        protected override Vector2 GetSize() => new Vector2(width, height);

        protected override Vector2 GetIconSize() => new Vector2(iconWidth, iconHeight);

        protected override int GetIconInset() => iconInset;
    }
}
