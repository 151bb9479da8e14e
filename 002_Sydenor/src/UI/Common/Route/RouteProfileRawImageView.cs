/*
 * Raw image view that keeps a 0 to 1 progress value in the red channel of its color, which the
 * material loaded from Resources can read. Initialize starts progress at 0.5 with the other
 * channels fixed at 0, 0 and 1. The Color and Tinted setters throw on purpose, so Progress,
 * writing through base.Color, is the only way to change the color.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Route
{
    public class RouteProfileRawImageView : UICachedRawImageView
    {
        private const string MaterialPath = "Materials/RouteProfileProgressMaterial";

        protected override void Initialize()
        {
            base.Initialize();

            base.Color = new Color(0.5f, 0, 0, 1);
            
            var material = Resources.Load<Material>(MaterialPath);
            RawImage.RawImageComponent.material = material;
        }

        public float Progress
        {
            get => Color.r;
            set
            {
                var c = Color;
                // Copies the current color and replaces red with the clamped value; 1.5 is stored
                // as 1.
                c.r = Mathf.Clamp01(value);
                base.Color = c;
            }
        }

        public override bool Tinted
        {
            get => true;
            set => throw new System.InvalidOperationException("Cannot set Tint for RouteProfileRawImageView");
        }

        public override Color Color
        {
            get => base.Color;
            set => throw new System.InvalidOperationException("Cannot set Color for RouteProfileRawImageView");
        }
    }
}
