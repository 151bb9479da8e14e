/*
 * Turns the main rider pin into a keyboard or controller control. While its button is selected,
 * Submit toggles a distance edit mode that enlarges the pin and halves its alpha. The horizontal
 * axis is then sent as distance deltas through MainRiderPinController's callback. Cancel, or the
 * button losing selection, leaves edit mode and restores the normal size and color.
 */
using System;
using Sydenor.UI.Common;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Training.AltitudeChart
{
    public class MainRiderPinTrainingView : MainRiderPinView
    {
        /// <summary>
        /// MinValue makes the first Submit's elapsed time huge, so it is never debounced.
        /// </summary>
        private DateTime distanceEditModeChangeTimestamp = DateTime.MinValue;

        private MainRiderPinController controller;
        private Color pinColor;
        private bool distanceEditMode;
        /// <summary>
        /// Set on frames where the button is selected but Submit is not pressed; a Submit arriving
        /// within 0.2 s of the last toggle is ignored only after such a frame.
        /// </summary>
        private bool distanceEditModeBreak;

        public Color PinColor
        {
            private get => pinColor;
            // Stores the base color so edit mode can restore it after dimming.
            set
            {
                pinColor = value;
                SetColor(pinColor);
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            controller = AddComponent<MainRiderPinController>();
            
            tag = "Dragable";
            AddComponent<MouseOverPointer>();
        }

        protected override void Update()
        {
            base.Update();

            if (EventSystem.current.currentSelectedGameObject == Button.ButtonComponent.gameObject)
            {
                if (Input.GetButtonDown("Submit"))
                {
                    // After 0.2 seconds the even comes from another thread probably, so we need this protection to prevent
                    // opening and closing the edit mode in short time.
                    var elapsedTime = DateTime.UtcNow.Subtract(distanceEditModeChangeTimestamp).TotalSeconds;
                    // The elapsed >= 0 check ignores a timestamp lying in the future.
                    if (elapsedTime < 0.2f && elapsedTime >= 0 && distanceEditModeBreak)
                    {
                        return;
                    }
                    
                    distanceEditModeChangeTimestamp = DateTime.UtcNow;
                    distanceEditModeBreak = false;
                    distanceEditMode = !distanceEditMode;
                    if (distanceEditMode)
                    {
                        var color = PinColor;
                        // 42.9 × 49.5 is the normal 39 × 45 scaled by 1.1.
                        Size = new Vector2(42.9f, 49.5f);
                        color.a = 0.5f;
                        SetColor(color);
                    }
                    else
                    {
                        Size = new Vector2(39f, 45f);
                        SetColor(PinColor);
                    }
                }
                else
                {
                    distanceEditModeBreak = true;
                }

                if (Input.GetButtonDown("Cancel") && distanceEditMode)
                {
                    distanceEditMode = false;
                    Size = new Vector2(39f, 45f);
                    SetColor(PinColor);
                }

                // Full axis deflection sends 0.25 per second, for example about 0.004 per 16 ms
                // frame.
                var value = Input.GetAxis("Horizontal") * Time.deltaTime * 0.25f;
                if (value != 0 && distanceEditMode)
                {
                    controller.PerformDistanceChangeAction?.Invoke(value);
                }
            }
            else
            {
                if (distanceEditMode)
                {
                    distanceEditMode = false;
                    Size = new Vector2(39f, 45f);
                    SetColor(PinColor);
                }
            }
        }
    }
}
