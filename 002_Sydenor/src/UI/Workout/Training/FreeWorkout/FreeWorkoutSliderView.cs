/*
 * A vertical power slider whose handle shows a formatted power label and whose Value can go past
 * the track's end. Values above VirtualTreshold place the handle at the top, while the real number
 * is kept and displayed. The label and the stored value are updated from the slider's change
 * event, so reading Value returns the most recently reported value.
 */
using System;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Factories;
using Sydenor.Utils;
using UnityEngine.UI;
using Consts = Sydenor.UI.Common.Consts;
using Units = Sydenor.Backend.Utils.Units;

namespace Sydenor.UI.Workout.Training.FreeWorkout
{
    public class FreeWorkoutSliderView : UIColorSlider
    {
        public float MaxVirtualValue { get; set; }

        public const float SliderMargin = 10;

        private UILabel handleLabel;
        private const string HandlePath = "Images/Workouts/workout-free-mode-slider-handle";
        private float actualValue;

        protected override void Initialize() {
            base.Initialize();
            OnValueChanged.AddListener(ValueChanged);
        }

        /// <summary>
        /// The threshold is the base slider's MaxValue, so it marks the top of the visible track.
        /// </summary>
        public float VirtualTreshold {
            get => MaxValue;
            set => MaxValue = value;
        }

        public new float Value {
            get => actualValue;
            set {
                // Only the base value is capped. For example, with a threshold of 450, setting 600
                // puts the handle at the top.
                base.Value = value > VirtualTreshold ? VirtualTreshold : value;
                // The uncapped value is raised after the base assignment. If the base slider
                // reports the capped value first, this call still leaves the label and stored
                // value at the real number.
                OnValueChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// The 10-unit margin is given to the base class as a fraction of the slide area's length.
        /// </summary>
        protected override float SliderMargins => SliderMargin / HandleSlideAreaLength;

        protected override UIView CreateHandle() {
            var handle = Create<UICachedImageView>(HandleSlideArea.transform, "Handle");
            handle.AddComponent<MouseOverPointer>();
            handle.RectTransform.pivot = new Vector2(1, 0.5f);
            handle.Sprite = Resources.Load<Sprite>(HandlePath);
            handle.Image.ImageType = Image.Type.Sliced;
            // The handle is built at 300 by 128 and shown at half scale, so it appears as 150 by
            // 64. Its pivot is the right middle.
            handle.Scale = Vector3.one * 0.5f;
            handle.Size = new Vector2(300, 128);
            handle.BackgroundColor = Consts.Colors.Clear;
            handle.Color = Consts.Colors.White;

            handleLabel = LabelFactory.Create(handle.transform, fontSize: 48, font: Consts.Fonts.Workouts.Roboto900);
            handleLabel.name = nameof(handleLabel);
            handleLabel.Color = Consts.Colors.Black;
            handleLabel.Position = new Vector2(33, 26);
            handleLabel.Size = new Vector2(198, 68);
            handleLabel.HorizontalAlignment = HorizontalAlignmentOptions.Right;

            return handle;
        }

        /// <summary>
        /// The handle's right edge sits at 30 % of the slider's width, so most of the handle
        /// reaches out to the left of the track.
        /// </summary>
        protected override void LayoutHandle() => Handle.Right = Width * 0.3f;

        private void ValueChanged(float value) {
            // The label shows the value rounded to whole watts. The stored value is not rounded.
            handleLabel.Text = Units.FormatPower(Mathf.RoundToInt(value));
            actualValue = value;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();

            HandleSlideArea.Size = new Vector2(Width, Height - 20);
            HandleSlideArea.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
        }
    }
}
