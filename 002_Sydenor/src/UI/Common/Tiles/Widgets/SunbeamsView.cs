/*
 * Shows a sunbeams texture as a square image centred in the view, rotating clockwise without
 * stopping at one full turn every 15 seconds. The texture is loaded once and shared by all
 * instances.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles.Widgets
{
    public class SunbeamsView : UIView
    {
        private static Texture sunbeamsTexture;

        /// <summary>
        /// This is 1/15 of a turn per second, or 24 degrees per second. The negative factor in
        /// Update makes the turn clockwise.
        /// </summary>
        private const float RotationsPerSecond = 1 / 15f;

        private static Texture SunbeamsImage => sunbeamsTexture ??=
            Resources.Load<Texture2D>("Images/Design3/Tiles/image-challenge-sun-beams");

        private UIRawImageView image;

        protected override void Initialize()
        {
            base.Initialize();

            image = UIRect.Create<UIRawImageView>(transform, nameof(image));
            image.Texture = SunbeamsImage;

            NeedsLayoutChildren = true;
            // A centre pivot makes the image spin around its middle instead of a corner.
            image.RectTransform.pivot = new Vector2(0.5f, 0.5f);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            image.Size = Vector2.one * Mathf.Min(Width, Height);
            image.Position = Size / 2;
        }

        protected override void Update()
        {
            base.Update();
            image.transform.Rotate(new Vector3(0, 0, Time.deltaTime * RotationsPerSecond * -360), Space.Self);
        }
    }
}
