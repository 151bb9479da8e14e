/*
 * Draws a sliced border sprite over a SimpleButton and resizes it to the whole button on every
 * layout. The sprite comes from a static cache keyed by corner radius and thickness, so buttons of
 * the same shape share one generated sprite. A color change applies at once when the border
 * exists, and a thickness change looks the sprite up again. After creation, any existing hover
 * colors are refreshed so the border takes the current border color.
 */
using System;
using System.Collections.Generic;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Buttons
{
    [RequireComponent(typeof(SimpleButton))]
    public class SimpleButtonBorder : SimpleButtonExtension
    {
        private int borderThickness = 2;
        /// <summary>
        /// Stored separately so a color set before Awake is applied when CreateBorder runs; until
        /// set it is default(Color), fully transparent.
        /// </summary>
        private Color color;

        public UIImage Border { get; private set; }

        public Color Color
        {
            get => this.color;
            set
            {
                this.color = value;
                if (this.Border != null)
                {
                    this.Border.Color = this.color;
                }
            }
        }

        public int BorderThickness
        {
            get => this.borderThickness;
            set
            {
                // An unchanged thickness skips the sprite lookup.
                if (this.borderThickness == value)
                {
                    return;
                }

                this.borderThickness = value;
                this.UpdateBorderTexture();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Full button size at the origin, so the sliced sprite frames the whole button.
            this.Border.Size = this.SimpleButton.Size;
            this.Border.Position = Vector2.zero;
        }

        protected override void Awake()
        {
            base.Awake();
            this.CreateBorder();
            this.UpdateBorderTexture();

            this.SimpleButton.HoverColors(false)?.RefreshColors();
            // An immediate layout sizes the border before the button's next layout pass.
            this.LayoutChildren();
        }

        private void CreateBorder()
        {
            this.Border = UIRect.Create<UIImage>(this.SimpleButton.transform, "Border");
            this.Border.ImageComponent.type = Image.Type.Sliced;
            this.Border.Color = this.color;
        }

        private void UpdateBorderTexture()
        {
            var sign = new Vector4(Math.Sign(this.SimpleButton.CornerRadius.x),
                Math.Sign(this.SimpleButton.CornerRadius.y),
                Math.Sign(this.SimpleButton.CornerRadius.z),
                Math.Sign(this.SimpleButton.CornerRadius.w));
            // Each nonzero corner grows by half the thickness, with the sign giving its direction;
            // e.g. radius (8,8,0,8) with thickness 2 gives (9,9,0,9), and square corners stay
            // square.
            var cornerRadius = this.SimpleButton.CornerRadius + sign * this.BorderThickness / 2;

            this.Border.Sprite = SpriteCache.Get(cornerRadius, this.BorderThickness);
        }

        private static class SpriteCache
        {
            /// <summary>
            /// Entries are only ever added here, so one sprite per distinct radius and thickness
            /// stays for the program's lifetime.
            /// </summary>
            private static readonly Dictionary<(Vector4, int), Sprite> Cache = new Dictionary<(Vector4, int), Sprite>();

            public static Sprite Get(Vector4 cornerRadius, int borderThickness)
            {
                // The tuple key compares radius components exactly, so radii differing only by
                // rounding get separate sprites.
                if (!Cache.TryGetValue((cornerRadius, borderThickness), out var sprite))
                {
                    Cache.Add((cornerRadius, borderThickness), sprite = UIUtils.CreateSprite(cornerRadius, borderThickness));
                }

                return sprite;
            }
        }
    }
}
