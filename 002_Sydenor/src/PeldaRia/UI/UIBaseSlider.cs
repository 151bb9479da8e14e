/*
 * Drives a Unity Slider component and lays out its parts by hand: a thin Background track, a Fill
 * inside the track and a Handle inside a HandleSlideArea. Every part is created lazily on first
 * use, and Initialize hands Fill and Handle to the Slider as its fill and handle rects. Each
 * change of value, direction or of the Slider's own value event only raises NeedsLayoutChildren;
 * LayoutChildren then recomputes all positions from NormalizedValue and Direction. Subclasses can
 * replace the handle through CreateHandle and its sizing through LayoutHandle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaRia.UI
{
    /// <summary>
    /// A slider: a Background track BackgroundThickness thick, the Fill up to the value, and a Handle
    /// of HandleSize moving within the HandleSlideArea.
    /// </summary>
    public class UIBaseSlider : UIView
    {
        private Slider slider;
        private UIView background;
        private UIView fill;
        private UIView handleSlideArea;
        private UIView handle;

        /// <summary>
        /// Found on the game object or added on first read, then cached; all value and direction
        /// properties below read and write through it.
        /// </summary>
        public Slider SliderComponent => slider != null ? slider : slider = GetComponent<Slider>() ?? gameObject.AddComponent<Slider>();

        public UIView Background => background != null ? background : background = Create<UIView>(transform, "background");

        /// <summary>
        /// Created under the Background, so its position is relative to the track and not to the
        /// slider.
        /// </summary>
        public UIView Fill => fill != null ? fill : fill = Create<UIView>(Background.transform, "fill");

        public UIView HandleSlideArea => handleSlideArea != null ? handleSlideArea : handleSlideArea = Create<UIView>(transform, "handleSlideArea");

        public UIView Handle => handle != null ? handle : handle = CreateHandle();

        /// <summary>
        /// Placed under HandleSlideArea so the handle's centre is measured inside the narrowed
        /// area.
        /// </summary>
        protected virtual UIView CreateHandle() => Create<UIView>(HandleSlideArea.transform, "handle");

        public Slider.SliderEvent OnValueChanged => SliderComponent.onValueChanged;

        public float HandleSize { get; set; } = 24;

        public float BackgroundThickness { get; set; } = 4;

        public Slider.Direction Direction
        {
            get => SliderComponent.direction;
            set
            {
                SliderComponent.direction = value;
                NeedsLayoutChildren = true;
            }
        }

        public bool Horizontal => Direction is Slider.Direction.LeftToRight or Slider.Direction.RightToLeft;

        public bool WholeNumbers
        {
            get => SliderComponent.wholeNumbers;
            set => SliderComponent.wholeNumbers = value;
        }

        public float MinValue
        {
            get => SliderComponent.minValue;
            set => SliderComponent.minValue = value;
        }

        public float MaxValue
        {
            get => SliderComponent.maxValue;
            set => SliderComponent.maxValue = value;
        }

        public float Value
        {
            get => SliderComponent.value;
            set
            {
                SliderComponent.value = value;
                NeedsLayoutChildren = true;
            }
        }

        public float NormalizedValue
        {
            get => SliderComponent.normalizedValue;
            set
            {
                SliderComponent.normalizedValue = value;
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            SliderComponent.fillRect = Fill.RectTransform;
            SliderComponent.handleRect = Handle.RectTransform;
            // Relayouts when the Slider's value changes from input as well as from code, so the
            // fill and handle follow a drag.
            OnValueChanged.AddListener(_ => NeedsLayoutChildren = true);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Right-to-left and top-to-bottom count the value from the far end, so t is flipped,
            // for example a normalized value of 0.25 gives t = 0.75.
            var reverse = Direction is Slider.Direction.RightToLeft or Slider.Direction.TopToBottom;
            var t = reverse ? 1 - NormalizedValue : NormalizedValue;
            // Sizes the handle and centres it across the track before the branches below place it
            // along the track.
            LayoutHandle();
            if (Horizontal)
            {
                Background.Size = new Vector2(Width, BackgroundThickness);
                Background.Position = new Vector2(0, (Height - BackgroundThickness) / 2);
                // The fill grows from the start side, which is the right end when reversed.
                Fill.Size = new Vector2(Width * NormalizedValue, BackgroundThickness);
                Fill.Position = new Vector2(reverse ? Width - Fill.Width : 0, 0);
                // The slide area is one handle shorter than the slider and starts half a handle
                // in, so the handle never pokes past either end, for example Width 200 and
                // HandleSize 24 give an area 176 wide at x 12, and t = 0.5 puts the handle's
                // centre at 88 in the area, 100 in the slider.
                HandleSlideArea.Size = new Vector2(Width - HandleSize, Height);
                HandleSlideArea.Position = new Vector2(HandleSize / 2, 0);
                Handle.CenterX = HandleSlideArea.Width * t;
            }
            else
            {
                Background.Size = new Vector2(BackgroundThickness, Height);
                Background.Position = new Vector2((Width - BackgroundThickness) / 2, 0);
                Fill.Size = new Vector2(BackgroundThickness, Height * NormalizedValue);
                // Not reversed, the fill sits against the bottom edge, the start of a
                // bottom-to-top slider.
                Fill.Position = new Vector2(0, reverse ? 0 : Height - Fill.Height);
                HandleSlideArea.Size = new Vector2(Width, Height - HandleSize);
                HandleSlideArea.Position = new Vector2(0, HandleSize / 2);
                // Uses 1 - t so the handle moves toward the same end as the fill, for example t =
                // 1 puts its centre at 0, the top of the area, where the fill ends when it covers
                // the whole track.
                Handle.CenterY = HandleSlideArea.Height * (1 - t);
            }
        }

        /// <summary>
        /// Sizes the handle and places it across the track; its place along the track follows the value.
        /// </summary>
        protected virtual void LayoutHandle()
        {
            // The handle is a square of HandleSize on each side.
            Handle.Size = new Vector2(HandleSize, HandleSize);
            if (Horizontal)
                Handle.CenterY = Height / 2;
            else
                Handle.CenterX = Width / 2;
        }
    }

    public class UISlider : UIBaseSlider
    {
    }
}
