/*
 * Shows a blurred, masked background image for a detail page, sized from the loaded texture's
 * aspect ratio and pinned to the top-right corner. Initialize loads the mask and placeholder
 * textures once into static fields shared by all instances, then builds the image view. Set swaps
 * in either a URL-loaded image or a resource texture, and LayoutChildren re-fits the image each
 * time layout runs.
 */
using PeldaRia.UI;
using Sydenor.Backend.ContentProvider.Model;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews.DetailPage
{
    public class DetailPageBackgroundView : ContainerView
    {
        private const float DefaultBackgroundHeight = 880;
        
        private const string MaskPath = "Images/Design3/RouteDetail/Mask/detail_mask";
        private const string PlaceholderImagePath = "Images/Design3/RouteDetail/image-route-placeholder";
        
        /// <summary>
        /// Loaded on the first Initialize of any instance and reused by later instances, so each
        /// resource is loaded once while the static field stays set.
        /// </summary>
        private static Texture2D mask;
        private static Texture2D placeholder;

        protected UIMaskedCachedRawImageView backgroundImage;

        protected override void Initialize()
        {
            base.Initialize();
            
            if (mask == null)
            {
                mask = Resources.Load<Texture2D>(MaskPath);
            }
            
            if (placeholder == null)
            {
                placeholder = Resources.Load<Texture2D>(PlaceholderImagePath);
            }
            
            MaskChildren = false;

            backgroundImage = UIRect.Create<UIMaskedCachedRawImageView>(transform, "backgroundImage");
            backgroundImage.MaskTexture = mask;
            backgroundImage.DefaultTexture = placeholder;
            backgroundImage.Blurred = true;

            Height = 1760;
        }

        /// <summary>
        /// A null model leaves the current image untouched. Dynamic backgrounds load ResourcePath
        /// as a URL with the model's blur flag. Any other type loads ResourcePath as a Resources
        /// texture and leaves DefaultTexture and Blurred as they were.
        /// </summary>
        public void Set(BackgroundImageViewModel background)
        {
            if (background == null)
            {
                return;
            }

            if (background.Type == BackgroundImageViewModel.BackgroundType.Dynamic)
            {
                // Url is cleared first and assigned last, so the placeholder and blur setting are
                // already in place when the new address is given.
                backgroundImage.Url = null;
                backgroundImage.DefaultTexture = placeholder;
                backgroundImage.Blurred = background.Blurred;
                backgroundImage.Url = background.ResourcePath;
            }
            else
            {
                backgroundImage.SetTextureFromResource(Resources.Load<Texture2D>(background.ResourcePath));
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutBackgroundToAspectRatio();
        }

        private void LayoutBackgroundToAspectRatio()
        {
            // Skips layout while the view or the texture has no size, which also avoids dividing
            // by a zero texture height.
            if (Height <= 0 || Width <= 0 || 
                backgroundImage.Texture == null ||
                backgroundImage.Texture.width <= 0 || 
                backgroundImage.Texture.height <= 0)
            {
                return;
            }

            float aspectRatio = (float)backgroundImage.Texture.width / backgroundImage.Texture.height;
            // firstly layout the background to always ensure visible image vertically on ALL resolutions
            float newHeight = DefaultBackgroundHeight;
            float newWidth = newHeight * aspectRatio;

            // if background width is greater than UI width
            if (newWidth > Width)
            {
                // trim to width and scale the background height with percentage as used in trimmed width
                float diffScale = Width / newWidth;
                // Example: a 1920x1080 texture gives a width of 880 * 1.778 ≈ 1564. In a 1200-wide
                // view the scale is 1200 / 1564 ≈ 0.767, so the image becomes 1200x675.
                newWidth = Width;
                newHeight *= diffScale;
            }
            
            backgroundImage.Width = newWidth;
            backgroundImage.Height = newHeight;
            
            // The image's right edge meets the view's right edge, so an image narrower than the
            // view leaves its unused space on the left.
            backgroundImage.Top = 0;
            backgroundImage.Right = Width;
        }
    }
}
