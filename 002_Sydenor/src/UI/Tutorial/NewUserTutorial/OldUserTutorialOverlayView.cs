/*
 * Draws a full-size tinted overlay with a highlighted rectangle, with corner and outline sizes, by
 * handing geometry and colors to a SlicedImageInQuad component. Each shorter Set overload turns a
 * view, rect, or position and size into an outset rectangle and a corner size, then calls the full
 * Set. The full Set replaces the image component and draws. SetMeshToQuad and Clear instead fill
 * the whole area with one color.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Tutorial.NewUserTutorial
{
    public class OldUserTutorialOverlayView : UIView
    {
        /// <summary>
        /// Null until the first Set or SetMeshToQuad; each of those destroys and recreates it.
        /// </summary>
        private SlicedImageInQuad? image;
        
        /// <summary>
        /// The rectangle last drawn, including any outset the calling overload added.
        /// </summary>
        public Rect Rect { get; private set; }

        public Vector2 Outset { get; set; } = new Vector2(10, 10);
        public Color ColorOutside { get; set; } = Sydenor.UI.Common.Consts.Colors.Design3.Background.OverlayDialog;
        public Color ColorInside { get; set; } = Sydenor.UI.Common.Consts.Colors.Black0;
        public Color ColorOutline { get; set; } = Sydenor.UI.Common.Consts.Colors.Design3.Background.Inset;
        public string SpritePath { get; set; } = "";
        public int OutlineSize { get; set; } = 4;

        protected override void Initialize()
        {
            base.Initialize();

            // Removes an Image component left on the object; drawing is done by the
            // SlicedImageInQuad that later calls add.
            var imageComponent = GetComponent<Image>();
            if (imageComponent)
                DestroyImmediate(imageComponent);
        }

        public void Set(Rect rect, string spritePath, int cornerSize, int outlineSize, Color colorOutside, Color colorInside, Color colorOutline)
        {
            Rect = rect;
            RenewImageComponent();
            // The overlay covers this view's Size, with the highlighted rectangle at rect.
            image!.Set(Size, spritePath, cornerSize, outlineSize, rect, colorOutside, colorInside, colorOutline);
        }

        public void Set(UIView uiView, Vector2 outset, string spritePath, int cornerSize, int outlineSize, Color colorOutside, Color colorInside, Color colorOutline)
        {
            Set(
                GetOverlayRect(uiView.Position, uiView.Size, outset),
                spritePath,
                cornerSize,
                outlineSize,
                colorOutside,
                colorInside,
                colorOutline
            );
        }

        public void Set(UIView uiView)
        {
            var viewScreenPosition = uiView.TryGetPositionOnScreen(out var pos, out _) ? pos : uiView.Position;

            // Corner size is the view's first corner radius plus the horizontal outset, rounded
            // up: radius 8 with outset 10 gives 18.
            Set(
                GetOverlayRect(viewScreenPosition, uiView.Size, Outset),
                SpritePath,
                Mathf.CeilToInt(uiView.CornerRadius.x + Outset.x),
                OutlineSize,
                ColorOutside,
                ColorInside,
                ColorOutline
            );
        }

        public void Set(Rect rect)
        {
            // Corner size is half the height plus the horizontal outset, rounded up: height 60
            // with outset 10 gives 40.
            Set(
                GetOverlayRect(rect.position, rect.size, Outset),
                SpritePath,
                Mathf.CeilToInt(rect.height / 2f + Outset.x),
                OutlineSize,
                ColorOutside,
                ColorInside,
                ColorOutline
            );
        }

        public void Set(Vector2 position, Vector2 size, Vector4 cornerRadius)
        {
            Set(
                GetOverlayRect(position, size, Outset),
                SpritePath,
                Mathf.CeilToInt(cornerRadius.x + Outset.x),
                OutlineSize,
                ColorOutside,
                ColorInside,
                ColorOutline
            );
        }

        public void SetMeshToQuad(Vector2 size, Color vertexColor)
        {
            RenewImageComponent();
            image!.SetMeshToQuad(size, vertexColor);
        }
        
        public void SetMeshToQuad(Vector2 size)
        {
            SetMeshToQuad(size, ColorOutside);
        }

        /// <summary>
        /// Replaces any highlight with a single quad in ColorOutside across the whole view.
        /// </summary>
        public void Clear()
        {
            SetMeshToQuad(Size);
        }

        private void RenewImageComponent()
        {
            if (image != null)
                DestroyImmediate(image);
            image = AddComponent<SlicedImageInQuad>();
            image.useSpriteMesh = true;
        }

        /// <summary>
        /// Grows the rectangle by outset on every side: position (200, 100), size (300, 60) and
        /// outset (10, 10) give position (190, 90) and size (320, 80).
        /// </summary>
        private Rect GetOverlayRect(Vector2 position, Vector2 size, Vector2 outset)
        {
            return new Rect(position - outset, size + outset * 2);
        }
    }
}
