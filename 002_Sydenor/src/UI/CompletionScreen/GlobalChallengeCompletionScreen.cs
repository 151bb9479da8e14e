/*
 * Completion overlay for global challenges that swaps in its own background texture and adds a
 * logo pinned to the top-right corner.
 */
using PeldaRia.UI;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.CompletionScreen
{
    public class GlobalChallengeCompletionScreen : CompletionOverlayScreen
    {
        private const string EffectPath = "Images/Design3/GlobalChallenge/background-effect";

        private UICachedRawImageView logo;

        protected override void Initialize()
        {
            base.Initialize();

            // The logo is a child of the screen, not of content, so content scaling leaves it at a
            // fixed 400 by 156, 40 from the top and right edges.
            logo = Create<UICachedRawImageView>(transform, "logo");
            backgroundEffect.Texture = Resources.Load<Texture2D>(EffectPath);
        }

        public void SetLogoUrl(string url)
        {
            logo.Url = url;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            logo.Size = new Vector2(400, 156);
            logo.Top = 40;
            logo.Right = Width - 40;
        }
    }
}
