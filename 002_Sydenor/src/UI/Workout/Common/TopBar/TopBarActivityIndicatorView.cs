/*
 * Shows a busy indicator as a soft Jonquil band that sweeps back and forth across the view.
 * StartActivity resets the band just off the left edge and starts a chain of position animations;
 * each leg's completion callback starts the next leg. StopActivity fades the band out and
 * deactivates it, which ends the chain. isActive stops repeated start or stop calls from
 * restarting or re-fading the animation.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    public class TopBarActivityIndicatorView : UIView
    {
        private const float AnimationDuration = 1.5f;
        private const int IndicatorWidth = 640;
        private UIRawImage gradient;
        
        private bool isActive;

        protected override void Initialize()
        {
            base.Initialize();
            gradient = Create<UIRawImage>(transform);
            gradient.Texture = CreateGradientTexture();
            gradient.Width = IndicatorWidth;
            gradient.Hidden = true;
        }

        private Texture2D CreateGradientTexture()
        {
            var clearJonquilColor = Sydenor.UI.Common.Consts.Colors.Workouts.Jonquil;
            // The band is transparent at both ends and full color in the middle, on a 640×1
            // texture stretched to the view's height.
            clearJonquilColor.a = 0;
            return Graphics2DUtils.CreateHorizontalLinearGradientTexture(IndicatorWidth, 1,
                new Color[]{clearJonquilColor, Sydenor.UI.Common.Consts.Colors.Workouts.Jonquil, clearJonquilColor},
                new float[] {0, 0.5f, 1f});
        }

        private Vector2 StartPosition => new Vector2(-gradient.Width, 0);
        private Vector2 LeftPosition => new Vector2(-gradient.Width/2, 0);
        /// <summary>
        /// Positions are left edges. LeftPosition puts the band's center at x 0 and RightPosition
        /// puts it at the view's right edge; with Width 1920, the right position is x 1600.
        /// </summary>
        private Vector2 RightPosition => new Vector2(Width - gradient.Width/2, 0);
        
        public void StartActivity()
        {
            if (isActive) return;

            isActive = true;
            gradient.Active = true;
            gradient.StopPositionAnimation();
            gradient.Position = StartPosition;
            gradient.StopAlphaAnimation();
            gradient.Alpha = 1f;
            AnimationLoop();
        }

        public void StopActivity()
        {
            if (!isActive) return;

            isActive = false;
            // Fades out over 0.3 s. Only when the fade ends is the gradient deactivated, which
            // stops AnimationLoop at its next callback.
            gradient.SetAlphaAnimated(0, .3f, () => gradient.Active = false);
        }

        private void AnimationLoop()
        {
            if (gradient.Active)
            {
                // Moves toward whichever side the band's center is farther from, so the band
                // ping-pongs. From the start position the center is at -320, so the first leg goes
                // right. Each leg takes 1.5 s.
                var pos = gradient.CenterX < Width/2 ? RightPosition : LeftPosition;
                gradient.SetPositionAnimated(pos, AnimationDuration, AnimationLoop);
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            gradient.Height = Height;
        }
    }
}
