/*
 * Wraps a RawImage on the same game object, forwarding texture, tint, UV rect and raycast flag. It
 * sizes the rect from the texture's pixel dimensions or keeps its width-to-height ratio.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A rect showing a texture.
    /// </summary>
    public class UIRawImage : UIRect
    {
        private RawImage rawImage;

        public RawImage RawImageComponent => rawImage != null ? rawImage : rawImage = GetComponent<RawImage>() ?? gameObject.AddComponent<RawImage>();

        public Texture Texture
        {
            get => RawImageComponent.texture;
            set => RawImageComponent.texture = value;
        }

        public Color Color
        {
            get => RawImageComponent.color;
            set => RawImageComponent.color = value;
        }

        public Rect UvRect
        {
            get => RawImageComponent.uvRect;
            set => RawImageComponent.uvRect = value;
        }

        public bool RaycastTarget
        {
            get => RawImageComponent.raycastTarget;
            set => RawImageComponent.raycastTarget = value;
        }

        /// <summary>
        /// Width over height, so a 400×200 texture gives 2. With no texture or a zero height it
        /// falls back to 1, a square.
        /// </summary>
        private float Aspect => Texture != null && Texture.height > 0 ? (float)Texture.width / Texture.height : 1f;

        public void SetNativeSize() => SetNativeAspect();

        /// <summary>
        /// Without a texture the size is left unchanged.
        /// </summary>
        public void SetNativeAspect()
        {
            if (Texture != null)
            {
                Size = new Vector2(Texture.width, Texture.height);
            }
        }

        /// <summary>
        /// With aspect 2, a width of 300 gives height 150.
        /// </summary>
        public void SetWidthPreserveAspect(float width) => Size = new Vector2(width, width / Aspect);

        public void SetHeightPreserveAspect(float height) => Size = new Vector2(height * Aspect, height);

        protected override void Initialize()
        {
            base.Initialize();
            // Makes sure the RawImage exists once the view is initialised.
            _ = RawImageComponent;
        }
    }
}
