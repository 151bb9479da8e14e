/*
 * Shows a fixed-width, clear-backed logo image loaded from a URL, and the image stays invisible
 * until its load succeeds. Set attaches the load callback before assigning the URL, so the
 * callback is already in place however soon loading reports back. TrimHeight makes the view
 * square. LayoutChildren sizes the logo to Width × Width and centres it horizontally.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;

namespace Sydenor.UI.Achievement {
    public class AchievementBadgeView : UIView {

        public const int ReferenceWidth = 120;
        
        private const int LabelOffset = 16;

        private Common.UICachedRawImageView logoImage;

        protected override void Initialize() {
            base.Initialize();
            
            BackgroundColor = Colors.Clear;

            Width = ReferenceWidth;

            logoImage = Create<Common.UICachedRawImageView>(transform);
            logoImage.name = "logoImage";
            // The logo starts tinted with the clear background colour, so nothing is drawn before
            // a URL has loaded.
            logoImage.Color = BackgroundColor;
        }

        public void Set(string logoUrl) {
            logoImage.Loaded = () => {
                // A failed load drops back to the clear tint, so the view never shows a white tint
                // over an empty texture.
                logoImage.Color = logoImage.IsLoaded ? UnityEngine.Color.white : BackgroundColor;
            };
            logoImage.Url = logoUrl;

            NeedsLayoutChildren = true;
        }

        public void TrimHeight() {
            Height = Width;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            // The logo is square at the view width (120 × 120 at the reference width). It ignores
            // Height, which is why TrimHeight sets Height to Width.
            logoImage.Size     = new UnityEngine.Vector2(Width, Width);
            logoImage.CenterX  = Width / 2;
        }
    }
}
