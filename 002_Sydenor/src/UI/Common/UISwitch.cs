/*
 * Builds an on/off switch from a Toggle on this view with a child handle that slides between the
 * two ends. Background and handle colors follow the state. A flag decides whether the next value
 * change animates: setting IsOn snaps, SetOnAnimated and user clicks animate. The toggle's change
 * listener calls UpdateHandle with that flag and then re-arms animation.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Consts;
using UnityEngine;
using UnityEngine.UI;
namespace Sydenor.UI.Common {
    public class UISwitch : UIView {
        private const float DefaultWidth = 60;
        private const float DefaultHeight = 30;

        /// <summary>
        /// Read once by the change listener and then reset to true.
        /// </summary>
        private bool animate = true;
        private float animationDuration = 0.05f;

        private Color onBackgroundColor = Colors.Design3.Toggle.BackgroundOn;
        private Color offBackgroundColor = Colors.Design3.Toggle.BackgroundOff;
        private Color onHandleColor = Colors.Design3.Toggle.HandleOn;
        private Color offHandleColor = Colors.Design3.Toggle.HandleOff;

        private float handleInset = 2;

        public float HandleInset {
            get => handleInset;
            set {
                handleInset = value;
                UpdateHandle(false);
            }
        }

        public UIView Handle { get; private set; }
        public Toggle ToggleComponent { get; private set; }

        public bool IsOn {
            get => ToggleComponent.isOn;
            set {
                // Only clears the flag; the listener snaps the handle if the value actually
                // changes.
                animate = false;
                ToggleComponent.isOn = value;
            }
        }

        public Color OnBackgroundColor {
            get => onBackgroundColor;
            set {
                onBackgroundColor = value;
                // A running color animation is stopped so it cannot overwrite the new color.
                StopAnimation("BackgroundColor");
                BackgroundColor = IsOn ? onBackgroundColor : offBackgroundColor;
            }
        }

        public Color OffBackgroundColor {
            get => offBackgroundColor;
            set {
                offBackgroundColor = value;
                StopAnimation("BackgroundColor");
                BackgroundColor = IsOn ? onBackgroundColor : offBackgroundColor;
            }
        }

        public Color OnHandleColor {
            get => onHandleColor;
            set {
                onHandleColor = value;
                Handle.BackgroundColor = IsOn ? onHandleColor : offHandleColor;
            }
        }

        public Color OffHandleColor {
            get => offHandleColor;
            set {
                offHandleColor = value;
                Handle.BackgroundColor = IsOn ? onHandleColor : offHandleColor;
            }
        }

        public void SetOnAnimated(bool on) {
            animate = true;
            ToggleComponent.isOn = on;
        }

        public Toggle.ToggleEvent OnValueChanged {
            get => ToggleComponent.onValueChanged;
            set => ToggleComponent.onValueChanged = value;
        }

        protected override void Initialize() {
            base.Initialize();

            Handle = Create<UIView>(transform, "Handle");
            Handle.BackgroundColor = onHandleColor;
            Handle.RaycastTarget = false;

            ToggleComponent = this.AddComponent<Toggle>();
            ToggleComponent.onValueChanged.AddListener(delegate {
                UpdateHandle(animate);
                animate = true;
            });

            Size = new(DefaultWidth, DefaultHeight);
            // A 30-high switch with inset 2 gets a 26 by 26 handle.
            Handle.Size = Vector2.one * (DefaultHeight - HandleInset * 2);

            SetCornerRadius(float.MaxValue);
            Handle.SetCornerRadius(float.MaxValue);

            UpdateHandle(false);
        }

        protected void UpdateHandle(bool animated) {
            // With width 60, handle 26 and inset 2, the handle sits at x 32 when on and x 2 when
            // off, both at y 2.
            var onPosition = new Vector2(IsOn ? Width - Handle.Width - HandleInset : HandleInset, HandleInset);
            var onBackgroundColor = IsOn ? OnBackgroundColor : OffBackgroundColor;

            Handle.BackgroundColor = IsOn ? onHandleColor : offHandleColor;

            if (animated) {
                Handle.SetPositionAnimated(onPosition, animationDuration);
                SetBackgroundColorAnimated(onBackgroundColor, animationDuration);
            } else {
                // Running animations are stopped so an earlier animated move cannot overwrite the
                // snapped state.
                Handle.StopPositionAnimation();
                StopAllAnimations();
                Handle.Position = onPosition;
                BackgroundColor = onBackgroundColor;
            }
        }
    }
}
