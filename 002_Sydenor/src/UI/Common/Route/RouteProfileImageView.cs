/*
 * Image view that stores a progress value in the red channel of its color, for the material it
 * assigns. Initialize sets the color to red 0.5, green 0, blue 0 and alpha 1, and loads the
 * material from Resources. The public Color and Tinted setters throw, so only Progress can change
 * the color, and it does so through base.Color.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Route
{
    public class RouteProfileImageView : UICachedImageView
    {
        private const string MaterialPath = "Materials/RouteProfileProgressMaterial";

        protected override void Initialize()
        {
            base.Initialize();

            base.Color = new Color(0.5f, 0, 0, 1);

            var material = Resources.Load<Material>(MaterialPath);
            Image.ImageComponent.material = material;
        }

        public float Progress
        {
            get => Color.r;
            set
            {
                var c = Color;
                // Only the red channel changes, clamped to 0 to 1; -0.2 is stored as 0.
                c.r = Mathf.Clamp01(value);
                base.Color = c;
            }
        }

        public override bool Tinted
        {
            get => true;
            set => throw new System.InvalidOperationException("Cannot set Tint for RouteProfileImageView");
        }

        public override Color Color
        {
            get => base.Color;
            set => throw new System.InvalidOperationException("Cannot set Color for RouteProfileImageView");
        }
    }
}
