/*
 * Wraps a Unity Image component behind plain properties, finding or adding the component on first
 * use. Colour and tinting are kept as separate state: Color is stored in its own field and reaches
 * the component only while Tinted is on, otherwise the component draws in white. Both setters
 * recompute the component colour from the two fields, so they may be set in either order. TrimSize
 * sizes the rect to the sprite's pixel size, and Initialize makes sure the component exists as
 * soon as the view is set up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A rect showing a sprite.
    /// </summary>
    public class UIImage : UIRect
    {
        private Image image;

        /// <summary>
        /// Found on the game object or added on first read, then cached; every property below reads
        /// and writes through it.
        /// </summary>
        public Image ImageComponent => image != null ? image : image = GetComponent<Image>() ?? gameObject.AddComponent<Image>();

        public Sprite Sprite
        {
            get => ImageComponent.sprite;
            set => ImageComponent.sprite = value;
        }

        private Color color = Color.white;
        private bool tinted = true;

        /// <summary> Multiplies the sprite while Tinted is on; kept for later when it is off. </summary>
        public Color Color
        {
            get => color;
            set
            {
                color = value;
                // While untinted, the new colour is only stored, for example setting red with
                // Tinted off leaves white on screen until Tinted turns on.
                ImageComponent.color = tinted ? value : Color.white;
            }
        }

        /// <summary> Off draws the sprite in its own colours. </summary>
        public bool Tinted
        {
            get => tinted;
            set
            {
                tinted = value;
                // Turning tint back on restores the stored colour.
                ImageComponent.color = tinted ? color : Color.white;
            }
        }

        public bool PreserveAspect
        {
            get => ImageComponent.preserveAspect;
            set => ImageComponent.preserveAspect = value;
        }

        public Image.Type ImageType
        {
            get => ImageComponent.type;
            set => ImageComponent.type = value;
        }

        public float FillAmount
        {
            get => ImageComponent.fillAmount;
            set => ImageComponent.fillAmount = value;
        }

        public Image.FillMethod FillMethod
        {
            get => ImageComponent.fillMethod;
            set => ImageComponent.fillMethod = value;
        }

        public int FillOrigin
        {
            get => ImageComponent.fillOrigin;
            set => ImageComponent.fillOrigin = value;
        }

        public bool FillClockwise
        {
            get => ImageComponent.fillClockwise;
            set => ImageComponent.fillClockwise = value;
        }

        public bool RaycastTarget
        {
            get => ImageComponent.raycastTarget;
            set => ImageComponent.raycastTarget = value;
        }

        /// <summary>
        /// The size of the sprite in pixels; zero without a sprite.
        /// </summary>
        public Vector2 NativeSize => Sprite != null ? Sprite.rect.size : Vector2.zero;

        public void SetNativeSize() => Size = NativeSize;

        /// <summary>
        /// Trimming an image means fitting it to its sprite, and a missing sprite gives a size of
        /// zero.
        /// </summary>
        public override void TrimSize() => SetNativeSize();

        protected override void Initialize()
        {
            base.Initialize();
            // Reads the property only to make it create the Image component during setup.
            _ = ImageComponent;
        }
    }
}
