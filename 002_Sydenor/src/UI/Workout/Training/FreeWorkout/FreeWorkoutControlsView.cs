/*
 * A vertical control column with an increase button, a power slider, a decrease button and a pause
 * button. Button clicks step the slider's value, and every slider change is reported as a whole
 * number through the callback given to CreateSlider. CreateSlider must run before layout or any
 * power change, because those read PowerSlider. TrimSize sizes the column and shortens only the
 * slider to fit a height limit. The slider background is coloured with the user's power zones,
 * with each zone boundary mapped onto the slider track.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Workout.Training.Controls;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;
using Consts = Sydenor.UI.Common.Consts;

namespace Sydenor.UI.Workout.Training.FreeWorkout
{
    public class FreeWorkoutControlsView : UIRect
    {
        private const float Spacing = 24.0f;
        private const float DefaultSliderLength = 264.0f;
        private const float ViewWidth = 64.0f;
        
        private IUserProfileManager userProfileManager;
        private Action<int> onValueChanged;
        
        public WorkoutControlButton IncreasePowerButton { get; private set; }
        public FreeWorkoutSliderView PowerSlider { get; private set; }
        public WorkoutControlButton DecreasePowerButton { get; private set; }
        public WorkoutControlButton PauseTrainingButton { get; private set; }

        protected override void Awake() {
            base.Awake();
            
            userProfileManager = IoC.Get<IUserProfileManager>();
        }

        protected override void Initialize() {
            base.Initialize();

            IncreasePowerButton = WorkoutControlButtonFactory.CreateIncreaseResistance(transform);
            // A click steps the power by 5 and a hold steps it by 25. Both go through SetPower and
            // its clamp.
            IncreasePowerButton.Action = () => Increase(5);
            IncreasePowerButton.HoldDownAction(() => Increase(25));

            DecreasePowerButton = WorkoutControlButtonFactory.CreateDecreaseResistance(transform);
            DecreasePowerButton.Action = () => Decrease(5);
            DecreasePowerButton.HoldDownAction(() => Decrease(25));
            
            PauseTrainingButton = WorkoutControlButtonFactory.CreatePause(transform);
        }

        /// <summary>
        /// <br>Trims width and height of the view based on the children's sizes.</br>
        /// <br>Optionally sets default height values.</br>
        /// </summary>
        /// <param name="maxHeight">Limits the height of the view by shortening the slider.</param>
        public void TrimSize(float maxHeight = float.MaxValue) {
            Width = ViewWidth;
            
            var count = transform.childCount;
            
            // The slider is reset to its default length on every call, so repeated shrinking does
            // not add up.
            var sliderHeight = PowerSlider is null ? 0.0f : (PowerSlider.Height = DefaultSliderLength);
            
            // With four children (three buttons and the slider), this gives 64 + 264 + 64 * 2 + 3
            // * 24 = 528.
            Height = ViewWidth + sliderHeight + ViewWidth * (count - 2) + (count - 1) * Spacing;

            if (Height > maxHeight && PowerSlider != null) {
                // Only the slider absorbs the excess. With a limit of 400, the slider loses 128
                // units and becomes 136 tall.
                PowerSlider.Height -= Height - maxHeight;
                Height = maxHeight;
            }
            
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            IncreasePowerButton.Position = Vector2.zero;
            // The items are stacked top to bottom with 24 units between them, starting from the
            // view's origin.
            PowerSlider.CenterX = Width * 0.5f;
            PowerSlider.Top = IncreasePowerButton.Bottom + Spacing;
            DecreasePowerButton.Top = PowerSlider.Bottom + Spacing;
            PauseTrainingButton.Top = DecreasePowerButton.Bottom + Spacing;
        }
        
        private void Increase(int increment) => SetPower(PowerSlider.Value + increment);
        
        private void Decrease(int decrement) => SetPower(PowerSlider.Value - decrement);
        
        /// <summary>
        /// The value is clamped to MinValue and MaxVirtualValue. The slider then shows any value
        /// above its virtual threshold at the top of its track, but keeps the real number.
        /// </summary>
        public void SetPower(float value) => PowerSlider.Value = Mathf.Min(Mathf.Max(value, PowerSlider.MinValue), PowerSlider.MaxVirtualValue);

        public void CreateSlider(int min, int max, int initValue, Action<int> valueChanged, float ftp) {
            // The visible track ends at 1.8 times FTP. For example, an FTP of 250 gives 450.
            // Values between this and max can still be set, but the handle stays at the top.
            float maxValue = ftp * 1.8f;
            
            // The slider and its gradient are built only on the first call. Later calls update
            // only the range and value, and keep the first callback.
            if (PowerSlider == null) {
                onValueChanged = valueChanged;
                
                PowerSlider = Create<FreeWorkoutSliderView>(transform, "PowerSlider");
                PowerSlider.WholeNumbers = true;
                PowerSlider.Direction = Slider.Direction.BottomToTop;
                PowerSlider.Size = new Vector2(32.0f, DefaultSliderLength);
                
                // The handle area is 20 units shorter than the slider, which matches the size the
                // slider uses in its own layout.
                PowerSlider.HandleSlideArea.Size = new Vector2(Width, PowerSlider.Height - 20);
                PowerSlider.BackgroundThickness = 32.0f;
                // The listener reads the callback from a field and reports the slider's Value cast
                // to an int.
                PowerSlider.OnValueChanged.AddListener(_ => onValueChanged?.Invoke((int) PowerSlider.Value));

                var zonesGradientEdges = CalculateGradientEdges(ftp, min, maxValue);
                
                // Colours and edge positions are doubled so that neighbouring zones meet at hard
                // edges rather than blending.
                PowerSlider.SetGradient(
                    keyColors: DuplicateItems(Consts.Colors.Design3.Workout.Segments.Zones), 
                    keyColorsPositions: DuplicateItems(zonesGradientEdges, 0, 1)
                );
            }

            PowerSlider.MinValue = min;
            PowerSlider.VirtualTreshold = maxValue;
            PowerSlider.MaxVirtualValue = max;
            
            PowerSlider.Value = initValue;
        }

        private List<float> CalculateGradientEdges(float ftp, float min, float max) {
            var edges = new List<float>();
            
            if (max <= min) {
                return edges;
            }

            // The edges are mapped into the handle area, not the whole slider. With 244 out of 264
            // units, the area covers about 0.924 of the track and starts about 0.038 from the
            // bottom.
            var gradientPartHeight = PowerSlider.HandleSlideArea.Height / PowerSlider.Height;
            
            var sliderOffset = (1.0f - gradientPartHeight) / 2.0f;
            
            // This yields null when the profile has no zones, no power zone or no items. The
            // caller then gets an empty list.
            var zones = userProfileManager.GetUserZones()?.GetZone(ZoneType.Power)?.Items?
                .Select(zone => new { Threshold = (float)zone.PercentMax }).ToList();

            if (zones == null) {
                return edges;
            }

            // The last zone is skipped, because its upper bound is the top of the track rather
            // than a boundary between two colours.
            for (var i = 0; i < zones.Count - 1; i++) {
                var zone = zones[i];
                var value = ftp * zone.Threshold / 100.0f;
                // For example, with an FTP of 250, a range of 30 to 450 and a 55 % threshold, the
                // value is 137.5. That gives 0.038 + 107.5 / 420 * 0.924, which is about 0.274.
                edges.Add(sliderOffset + (value - min) / (max - min) * gradientPartHeight);
            }
            
            return edges;
        }

        /// <summary>
        /// <br>Duplicates each item in an array and optionally adds start and end values.</br>
        /// <br>Transforms for example [a, b] into [start, a, a, b, b, end]</br>
        /// </summary>
        /// <param name="start">The start edge of the gradient.</param>
        /// <param name="end">The end edge of the gradient.</param>
        private static T[] DuplicateItems<T>(IEnumerable<T> gradient, T? start = null, T? end = null) where T : struct {
            var list = new List<T>();;
            foreach (var item in gradient) {
                list.Add(item);
                list.Add(item);
            }
            if (start != null) {
                // The start value goes in front, before the first doubled item.
                list.Insert(0, start.Value);
            }
            if (end != null) {
                list.Add(end.Value);
            }
            return list.ToArray();
        }
    }
}
