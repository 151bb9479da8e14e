/*
 * A square, transparent badge cell that shows one remote logo image. The logo keeps the clear
 * background tint until its image reports loaded and then turns white so the picture shows. Layout
 * keeps the logo a Width-by-Width square, centered horizontally.
 */
using PeldaRia.UI;
using PeldaRia.UI.Extensions;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementBadgeView : UIView
    {
        public const int ReferenceWidth = 120;
        private const int LabelOffset = 16;

        UICachedRawImageView logoImage;

        protected override void Initialize()
        {
            base.Initialize();
            
            BackgroundColor = Colors.Clear;
            Width = ReferenceWidth;

            logoImage = UIRect.Create<UICachedRawImageView>(transform);
            logoImage.name = "logoImage";
            // The clear tint keeps the logo invisible until the Loaded callback installed by Set
            // reports an image.
            logoImage.Color = BackgroundColor;
        }

        public void Set(string logoUrl)
        {
            // The callback is assigned before Url so it is already in place for the load that
            // setting Url starts.
            logoImage.Loaded = () =>
            {
                // If the callback fires without a loaded image, the logo keeps the clear tint.
                logoImage.Color = logoImage.IsLoaded ? UnityEngine.Color.white : BackgroundColor;
            };
            logoImage.Url = logoUrl;
            NeedsLayoutChildren = true;
        }

        public void TrimHeight()
        {
            // Makes the badge square, matching the logo size applied in LayoutChildren.
            Height = Width;
            NeedsLayoutChildren = true;
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            logoImage.Size = new Vector2(Width, Width);
            logoImage.CenterX = Width / 2;
        }
    }
}
