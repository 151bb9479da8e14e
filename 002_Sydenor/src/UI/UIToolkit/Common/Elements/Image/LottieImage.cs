using Sydenor.LottieLib;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Image
{
    /// <summary>
    /// An element for a Lottie animation. The frames come from the Lottie player; the element shows
    /// FallbackImage as its background whenever no animation plays.
    /// </summary>
    public class LottieImage : VisualElement
    {
        private Texture2D fallbackImage;

        public LottieAnimationAsset AnimationAsset { get; set; }

        public Texture2D FallbackImage
        {
            get => fallbackImage;
            set
            {
                fallbackImage = value;
                style.backgroundImage = value != null ? new StyleBackground(value) : new StyleBackground(StyleKeyword.Null);
            }
        }

        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Loads both from Resources and starts the animation.
        /// </summary>
        public void SetAnimationAssets(string animationPath, string fallbackImagePath)
        {
            AnimationAsset = Resources.Load<LottieAnimationAsset>(animationPath);
            FallbackImage = Resources.Load<Texture2D>(fallbackImagePath);
            Play();
        }

        /// <summary>
        /// Starts from the first frame; without an animation nothing plays.
        /// </summary>
        public void Play()
        {
            IsPlaying = AnimationAsset != null;
        }

        public new class UxmlFactory : UxmlFactory<LottieImage, UxmlTraits>
        {
        }
    }
}
