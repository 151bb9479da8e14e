/*
 * Adds an animation image to a SimpleButton that plays when the pointer enters or the button is
 * selected. In Awake it creates the image child and hides the button's own icon. If a hover-colors
 * component exists, it does this through that component's colors; otherwise it clears the image
 * color directly. On each button layout the animation is moved to the icon's position, so it takes
 * the icon's place.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Buttons
{
    [RequireComponent(typeof(SimpleButton))]
    public class SimpleButtonAnimatedImage : SimpleButtonExtension, IPointerEnterHandler, ISelectHandler
    {
        public UILottieImage AnimatedImage { get; private set; }

        public Vector2 Size
        {
            get => this.AnimatedImage.Size;
            set => this.AnimatedImage.Size = value;
        }

        protected override void Awake()
        {
            base.Awake();

            this.AnimatedImage = UIRect.Create<UILottieImage>(this.transform);
            this.AnimatedImage.name = "AnimatedImage";

            var hoverColors = this.SimpleButton.HoverColors(false);
            if (hoverColors != null)
            {
                // RefreshColors in the hover colors overwrites Image.Color, so the clear color has
                // to go into their ButtonColors rather than directly onto the image.
                hoverColors.ButtonColors = hoverColors.ButtonColors.With(null, null, null, new Styles.StateColors(Color.clear));
            }
            else
            {
                this.SimpleButton.Image.Color = Color.clear;
            }

        }

        public void SetAnimationAsset(string path, int width = 128, int height = 128)
        {
            this.AnimatedImage.SetAnimationAsset(path, width, height);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // Only the position follows the icon; the animation's size comes from Size or
            // SetAnimationAsset.
            this.AnimatedImage.Position = this.SimpleButton.Image.Position;
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            this.Play();
        }

        void ISelectHandler.OnSelect(BaseEventData eventData)
        {
            this.Play();
        }

        private void Play()
        {
            this.AnimatedImage.Play();
        }
    }
}
