/*
 * Adds a round dot inside the color slider's handle that shows the color under the handle. The dot
 * size comes from the handle size and the track thickness. The slide area is shortened by the dot
 * size, so at either end the dot stays over the background. The dot is refreshed whenever the
 * value changes and when the background texture is rebuilt, and ColorChanged is raised only when
 * the dot color actually changes.
 */
using Sydenor.UI.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.UserProfile.AvatarSetup.ColorSlider
{
    /// <summary>
    /// Special slider with color dot inside the handle.
    /// </summary>
    public class AvatarSetupColorSlider : UIColorSlider
    {
#region Protected fields

        /// <summary>
        /// A child of the handle, created in Initialize.
        /// </summary>
        protected UIView handleColorDot;

#endregion

#region Protected properties

        /// <summary>
        /// Gets the margin, calculated according to the size of color dot inside the handle.
        /// </summary>
        protected override float SliderMargins => (HandleSize - handleColorDot.Width) * 0.5f / HandleSlideAreaLength;

#endregion

#region Overrides - UIElement

        protected override void Initialize()
        {
            base.Initialize();
            
            handleColorDot = UIRect.Create<UIView>(Handle.transform, "handleColorDot");
            handleColorDot.BackgroundColor = Color.black;
            
            OnValueChanged.AddListener(UpdateColorDot);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (Horizontal)
            {
                // Example: a background 300 wide with a 10-wide dot gives a 290-wide slide area
                // centred on the background, which leaves 5 at each end.
                HandleSlideArea.Width = Background.Width - handleColorDot.Width;
                HandleSlideArea.CenterX = Background.CenterX;
                return;
            }
            
            // The vertical case uses the same rule along the height.
            HandleSlideArea.Height = Background.Height - handleColorDot.Height;
            HandleSlideArea.CenterY = Background.CenterY;
        }

#endregion

#region Overrides - UIColorSlider

        /// <summary>
        /// Updates theme handle size and rounding.
        /// </summary>
        protected override void UpdateHandleSize()
        {
            base.UpdateHandleSize();
            
            // Example: handle 24 and thickness 8 give a dot of 8; handle 6 and thickness 8 give a
            // dot of 3, half the handle.
            var colorDotSize = HandleSize > BackgroundThickness ? BackgroundThickness : HandleSize * 0.5f;
            handleColorDot.Size = Vector2.one * colorDotSize;
            // The dot is a child of the handle, so half the handle size centres it.
            handleColorDot.Center = Vector2.one * (HandleSize * 0.5f);
            // A radius of half the width makes the square dot a circle.
            handleColorDot.SetCornerRadius(handleColorDot.Width * 0.5f);
        }

        /// <summary>
        /// Updates theme background texture and color dot.
        /// </summary>
        protected override void UpdateBackgroundTexture()
        {
            base.UpdateBackgroundTexture();
            // A new texture can change the color at the current Value, so the dot is read again.
            UpdateColorDot(Value);
        }

#endregion

#region Private methods

        /// <summary>
        /// Updates handle color dot.
        /// </summary>
        private void UpdateColorDot(float handlePosition)
        {
            // Until slider colors exist, ColorValue has nothing to come from.
            if (sliderColors == null)
            {
                return;
            }

            // This check stops ColorChanged from firing when the value moves but the color stays
            // the same.
            if (handleColorDot.BackgroundColor == ColorValue)
            {
                return;
            }

            handleColorDot.BackgroundColor = ColorValue;
            ColorChanged?.Invoke(ColorValue);
        }
        
#endregion
    }
}
