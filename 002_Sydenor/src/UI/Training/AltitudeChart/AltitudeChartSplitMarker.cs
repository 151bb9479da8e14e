/*
 * Loads the rider pin sprite as a black 7.68 × 9.39 image to mark a split point on the altitude
 * chart.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class AltitudeChartSplitMarker : UIImageView
    {
        private const string IconPath = "Images/AltitudeChart/pin-rider";

        protected override void Initialize()
        {
            base.Initialize();

            Sprite = Resources.Load<Sprite>(IconPath);
            Color = Colors.Black;
            Size = new Vector2(7.68f, 9.39f);
        }
    }
}
