using Sydenor.LottieLib;
using UnityEngine;

namespace PeldaRia.UI
{
    /// <summary>
    /// A rect for a Lottie animation rendered at a fixed pixel size. The frames come from the Lottie
    /// player; FallbackImage is drawn whenever no animation plays.
    /// </summary>
    public class UILottieImage : UIRect
    {
        private UIRawImage image;

        private UIRawImage Image => image != null ? image : image = Create<UIRawImage>(transform, "image");

        public LottieAnimationAsset AnimationAsset { get; private set; }

        public Vector2Int RenderSize { get; private set; }

        public bool IsPlaying { get; private set; }

        public Texture2D FallbackImage
        {
            get => Image.Texture as Texture2D;
            set => Image.Texture = value;
        }

        public void SetAnimationAsset(string path, int width, int height)
        {
            AnimationAsset = Resources.Load<LottieAnimationAsset>(path);
            RenderSize = new Vector2Int(width, height);
        }

        /// <summary>
        /// Starts from the first frame; without an animation nothing plays.
        /// </summary>
        public void Play()
        {
            IsPlaying = AnimationAsset != null;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            Image.Position = Vector2.zero;
            Image.Size = Size;
        }
    }
}
