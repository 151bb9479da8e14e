using System.Linq;
using Sydenor.UI.Common.Elements;
using Sydenor.UI.Route.Tiles.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    using UnityEngine;
// ReSharper disable InconsistentNaming
    
    public class ImageCurtain : UitkTemplateScript
    {
        private const string CurtainUssClassName = "sydenor-curtain";

        private VisualElement rightContainer;
        private VisualElement leftContainer;

        private VisualElement rightContent;
        private VisualElement leftContent;

        /// <summary>
        /// This is the fraction of the width shown from the left image. It stays within 0 to 1, and
        /// 0.5 splits the view down the middle.
        /// </summary>
        private float overlay = 0.5f;
        public float Overlay
        {
            get => overlay;
            set
            {
                // Compares the clamped value, so setting something out of range that clamps to the
                // current value does no relayout.
                if (Mathf.Clamp(value, 0, 1) == overlay)
                    return;

                overlay = Mathf.Clamp(value, 0, 1);
                UpdateCurtain();
            }
        }

        public ImageCurtain(VisualElement root)
            : base(root)
        {
            root.AddToClassList(CurtainUssClassName);

            leftContainer = root.AssertQ("LP");
            rightContainer = root.AssertQ("RP");

            leftContent = leftContainer.AssertQ("LC");
            rightContent = rightContainer.AssertQ("RC");

            // Each container is a clipping window. Its content keeps the full width and is only
            // cut, so the image is never squeezed.
            leftContainer.style.overflow = rightContainer.style.overflow = Overflow.Hidden;
            leftContent.style.position = rightContent.style.position = 
                leftContainer.style.position = rightContainer.style.position = Position.Absolute;
            
            rightContainer.style.top = leftContainer.style.top =
                rightContent.style.top = leftContent.style.top = 0;
            rightContainer.style.bottom = leftContainer.style.bottom =
                rightContent.style.bottom = leftContent.style.bottom = 0;
            
            rightContainer.style.left = leftContainer.style.left = leftContent.style.left = 0;
            rightContainer.style.right = leftContainer.style.right = rightContent.style.right = 0;
            // The left content is pinned to the left edge and the right content to the right edge.
            // Both images therefore line up with the full frame while the windows show parts of
            // them.
            rightContent.style.left = leftContent.style.right = StyleKeyword.None;
                
            // contentRect is only known after layout, so the split is computed again whenever the
            // geometry changes.
            Root.RegisterCallback<GeometryChangedEvent>(_ => UpdateCurtain());
            UpdateCurtain();
        }

        void UpdateCurtain()
        {
            var contentRect = Root.contentRect;

            // Before the first layout the size may be NaN or collapsed. Skipping it avoids writing
            // invalid style lengths.
            if (float.IsNaN(contentRect.width) || contentRect.width <= 1 ||
                float.IsNaN(contentRect.height) || contentRect.height <= 1)
                return;

            var width = contentRect.width;
            var halfLen = width * overlay;

            // For example, with width 400 and overlay 0.25 the left window covers 0 to 100. Its
            // right inset is 300, and the right window starts at 99.5.
            leftContainer.style.right = width - halfLen;
            // The half-pixel overlap leaves no gap at the seam. The Max keeps the left edge from
            // going below 0 when overlay is 0.
            rightContainer.style.left = Mathf.Max(halfLen - 0.5f, 0);

            leftContent.style.width = width;
            rightContent.style.width = width;
        }

        public void SetTextures(Texture2D left, Texture2D right)
        {
            leftContent.style.backgroundImage = left;
            rightContent.style.backgroundImage = right;
        }
    }
}
