/*
 * Builds a two-handle range slider from two overlapping sliders that share one rect, range and
 * direction. The lower and upper handles are kept from crossing, once by the value setters and
 * again in the change handler. A fill bar is drawn between them. Layout narrows both sliders'
 * slide areas by the handle sizes and places background and fill along the current axis. Every
 * handle move passes through OnValueChange, which re-pins the handles, redraws the fill and
 * reports both values.
 */
using System;
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using UnityEngine;
using UnityEngine.UI;
namespace Sydenor.UI.Common {
    public class UIRangeSlider : UIRect {

        public Action<float, float> ValueChanged;

        #region components

        public UIView HandleLower => sliderLower.Handle;
        public UIView HandleUpper => sliderUpper.Handle;

        public UIView Background { get; private set; }
        public UIView Fill { get; private set; }

        #endregion components

        public (float min, float max) ValueRange {
            // Both sliders get the same range, so reading the lower one is enough.
            get => (sliderLower.MinValue, sliderLower.MaxValue);
            set {
                sliderLower.MinValue = sliderUpper.MinValue = value.Item1;
                sliderLower.MaxValue = sliderUpper.MaxValue = value.Item2;
            }
        }

        /// <summary>
        /// The order of the two writes avoids clamping against the old value: from (2,4), setting
        /// (6,8) writes upper 8 first, then lower 6; setting (0,1) writes lower 0 first, then upper
        /// 1.
        /// </summary>
        public (float, float) Value {
            get => (ValueLower, ValueUpper);
            set {
                if (value.Item2 >= ValueLower) {
                    ValueUpper = value.Item2;
                    ValueLower = value.Item1;
                } else {
                    ValueLower = value.Item1;
                    ValueUpper = value.Item2;
                }
            }
        }

        public float ValueLower {
            get => sliderLower.Value;
            // A lower value above the upper handle is cut down to it; ValueUpper likewise never
            // drops below the lower handle.
            set => sliderLower.Value = value <= sliderUpper.Value ? value : sliderUpper.Value;
        }

        public float ValueUpper {
            get => sliderUpper.Value;
            set => sliderUpper.Value = value >= sliderLower.Value ? value : sliderLower.Value;
        }

        public Slider SliderLowerComponent => sliderLower.SliderComponent;
        public Slider SliderUpperComponent => sliderUpper.SliderComponent;

        public Slider.Direction Direction {
            get => sliderLower.Direction;
            set => sliderLower.Direction = sliderUpper.Direction = value;
        }

        public bool WholeNumbers {
            get => sliderLower.SliderComponent.wholeNumbers;
            set => sliderLower.SliderComponent.wholeNumbers = sliderUpper.SliderComponent.wholeNumbers = value;
        }

        public bool Horizontal => sliderLower.SliderComponent.direction is Slider.Direction.LeftToRight or Slider.Direction.RightToLeft;

        /// <summary>
        /// A negative inset means the shorter side of the slider is used as the inset.
        /// </summary>
        public float BackgroundInset { get; set; } = -1;

        private float backgroundThickness = 8;

        public float BackgroundThickness {
            get => backgroundThickness;
            set {
                backgroundThickness = value;
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize() {
            base.Initialize();

            Size = new(200, 40);

            // Background and fill are created before the sliders, so as earlier siblings they
            // render beneath the handles.
            Background = Create<UIView>(transform, "Background");
            Background.BackgroundColor = Color.white;

            Fill = Create<UIView>(transform, "Fill");
            Fill.BackgroundColor = new Color(0.7f, 0.7f, 0.7f);

            // Normalized 0 and 1, so a new slider spans its whole range.
            sliderLower = CreateSlider("sliderLower", 0, OnLeftValueChange);
            sliderUpper = CreateSlider("sliderUpper", 1, OnRightValueChange);

            sliderLower.Handle.AddComponent<MouseOverPointer>();
            sliderUpper.Handle.AddComponent<MouseOverPointer>();
        }


        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The lower handle extends left or down from its value point and the upper one right
            // or up, so equal values put them edge to edge.
            if (Horizontal) {
                sliderLower.Handle.RectTransform.pivot = new(1, 0.5f);
                sliderUpper.Handle.RectTransform.pivot = new(0, 0.5f);
            } else {
                sliderLower.Handle.RectTransform.pivot = new(0.5f, 1);
                sliderUpper.Handle.RectTransform.pivot = new(0.5f, 0);
            }

            sliderLower.Size = Size;
            sliderUpper.Size = Size;

            sliderLower.LayoutChildrenIfNeeded();
            sliderUpper.LayoutChildrenIfNeeded();

            if (Horizontal) {
                // E.g. Width 200 with two 20-wide handles gives a 160-wide slide area starting at
                // x 20.
                sliderLower.HandleSlideArea.Width = sliderUpper.HandleSlideArea.Width = Width - HandleLower.Width - HandleUpper.Width;
                sliderLower.HandleSlideArea.Left = sliderUpper.HandleSlideArea.Left = HandleLower.Width;
            } else {
                sliderLower.HandleSlideArea.Height = sliderUpper.HandleSlideArea.Height = Height - HandleLower.Height - HandleUpper.Height;
                sliderLower.HandleSlideArea.Top = sliderUpper.HandleSlideArea.Top = HandleLower.Height;
            }

            // With the default inset and size 200x40, the inset is 40, so the background is 160 by
            // 8.
            var inset = BackgroundInset >= 0 ? BackgroundInset : Math.Min(Width, Height);

            Background.Size = Horizontal ? new(Width - inset, backgroundThickness) : new(backgroundThickness, Height - inset);
            Background.Center = Size * 0.5f;

            UpdateFillArea();
        }

        public void SetValuesToDefault() {
            sliderLower.Value = sliderLower.MinValue;
            sliderUpper.Value = sliderUpper.MaxValue;
        }

        private void OnLeftValueChange() => OnValueChange(true);
        private void OnRightValueChange() => OnValueChange(false);

        private void OnValueChange(bool handleA) {
            if (sliderUpper == null || sliderLower == null) return;
            // A handle dragged past the other is pinned to it; handleA marks the lower handle.
            if (sliderLower.NormalizedValue > sliderUpper.NormalizedValue) {
                if (handleA) sliderLower.NormalizedValue = sliderUpper.NormalizedValue;
                else sliderUpper.NormalizedValue = sliderLower.NormalizedValue;
            }

            UpdateFillArea();
            ValueChanged?.Invoke(ValueLower, ValueUpper);
        }

        /// <summary>
        /// E.g. normalized 0.25 and 0.75 with a 160-wide area starting at 20 gives a fill 80 wide
        /// at x 60.
        /// </summary>
        private void UpdateFillArea() {
            Fill.Size = Horizontal
                ? new((sliderUpper.NormalizedValue - sliderLower.NormalizedValue) * sliderLower.HandleSlideArea.Width, Background.Height)
                : new(Background.Width, (sliderUpper.NormalizedValue - sliderLower.NormalizedValue) * sliderLower.HandleSlideArea.Height);

            Fill.Position = Horizontal
                ? new(sliderLower.HandleSlideArea.Left + sliderLower.NormalizedValue * sliderLower.HandleSlideArea.Width, Background.Top)
                : new(Background.Left, sliderLower.HandleSlideArea.Top + sliderLower.NormalizedValue * sliderLower.HandleSlideArea.Height);
        }

        private UIBaseSlider sliderLower;
        private UIBaseSlider sliderUpper;

        private UIBaseSlider CreateSlider(string goName, float defaultValue, Action valueChanged) {
            var slider = Create<UIBaseSlider>(transform, goName);
            // The wrapper drops the slider's float argument; the handlers read the values
            // themselves.
            slider.OnValueChanged.AddListener(delegate { valueChanged(); });
            slider.NormalizedValue = defaultValue;
            return slider;
        }
    }
}
