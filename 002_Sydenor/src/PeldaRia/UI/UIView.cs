/*
 * Gives a rect a background backed by an Image that is added only on first write. Until then the
 * getters report clear and null, so reading never creates components. Corner radius, border width
 * and border colour are kept as plain values. The class can also switch hit-testing, animate the
 * background colour through a named animation, and add or remove a RectMask2D to clip children.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A rect with an optional background: colour, rounded corners (left-top, right-top, right-bottom,
    /// left-bottom), a border, and clipping of its children.
    /// </summary>
    public class UIView : UIRect
    {
        private Image image;
        private Vector4 cornerRadius;

        public Image ImageComponent => image != null ? image : image = GetComponent<Image>() ?? gameObject.AddComponent<Image>();

        public Color BackgroundColor
        {
            get => image != null ? image.color : Color.clear;
            set => ImageComponent.color = value;
        }

        public void SetBackgroundColorAnimated(Color targetColor, float duration = 0.3f, System.Action optCompletion = null)
        {
            var from = BackgroundColor;
            // The start colour is captured once, and each step lerps from it to the target by t.
            AnimateNamed(nameof(BackgroundColor), duration, t => BackgroundColor = Color.Lerp(from, targetColor, t), optCompletion);
        }

        public Sprite BackgroundSprite
        {
            get => image != null ? image.sprite : null;
            set => ImageComponent.sprite = value;
        }

        public Vector4 CornerRadius
        {
            get => cornerRadius;
            set => cornerRadius = value;
        }

        public virtual void SetCornerRadius(float radius) => CornerRadius = new Vector4(radius, radius, radius, radius);

        public float BorderWidth { get; set; }

        public Color BorderColor { get; set; } = Color.clear;

        public bool RaycastTarget
        {
            get => image != null && image.raycastTarget;
            set
            {
                // Turning hit-testing on with no image creates a fully transparent one, so the
                // view catches clicks without drawing. Turning it off never creates an image.
                if (value && image == null)
                {
                    ImageComponent.color = Color.clear;
                }
                if (image != null)
                {
                    image.raycastTarget = value;
                }
            }
        }

        /// <summary>
        /// Children are cut at this view's edges.
        /// </summary>
        public bool MaskChildren
        {
            get => GetComponent<RectMask2D>() != null;
            set
            {
                var mask = GetComponent<RectMask2D>();
                if (value && mask == null)
                {
                    gameObject.AddComponent<RectMask2D>();
                }
                else if (!value && mask != null)
                {
                    // Destroy takes effect at the end of the frame, so the getter still sees the
                    // mask until then.
                    Destroy(mask);
                }
            }
        }
    }
}
