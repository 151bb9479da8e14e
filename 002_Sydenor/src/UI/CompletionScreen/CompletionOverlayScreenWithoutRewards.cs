/*
 * Variant overlay for completions without rewards. The title stays at its full 220 font, and the
 * sequence skips the label-move and reward stages. After an optional delay it fades the screen in,
 * with the button fading in over the same second.
 */
using System.Collections;
using UnityEngine;

namespace Sydenor.UI.CompletionScreen
{
    public class CompletionOverlayScreenWithoutRewards : CompletionOverlayScreen
    {
        private float startDelay = 0f;

        public void SetStartDelay(float delay)
        {
            startDelay = delay;
        }

        protected override void CreateTitleLabel()
        {
            base.CreateTitleLabel();
            
            // Turning off auto-sizing fixes the title at the 220 maximum for the whole life of
            // this screen.
            titleLabel.EnableAutoSizing = false;
            titleLabel.FontSize = titleLabel.FontSizeMax;
        }

        protected override IEnumerator Animate()
        {
            yield return null;
            animationState = AnimationState.Running;
            
            // SetStartDelay must be called before the coroutine reaches this point for the delay
            // to apply; zero or a negative value means no wait.
            if (startDelay > 0)
            {
                yield return new WaitForSeconds(startDelay);
            }

            animationState = AnimationState.Running;
            AppearAnimation();
            AnimateButton();
            yield return new WaitForSeconds(ButtonAnimationDuration);
            animationState = AnimationState.Finished;
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Only resizes the title; the badge and subtitle stay where earlier layout passes put
        /// them.
        /// </summary>
        protected override void AnimationFinishedLayout()
        {
            titleLabel.TrimSize();
            titleLabel.Width = Mathf.Min(titleLabel.Width, Width - Inset * 2);
        }
    }
}
