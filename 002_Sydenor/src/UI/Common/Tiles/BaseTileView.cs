/*
 * Base for the tile views: a UIView that picks a width band, optionally shows a remote background
 * image with a placeholder and gradient, can dim itself, and turns clicks and selection into
 * callbacks. Initialize creates the background children once, and LayoutChildren calls the virtual
 * LayoutBackground, which subclasses extend. The placeholder and gradient textures are static and
 * built on the first Initialize, so all tiles share them. Clicking runs OnButtonClick, which
 * SetDetailPageAddress can set to push a screen.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.ScreenSystem;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;

namespace Sydenor.UI.Common.Tiles
{
    public class BaseTileView : UIView, ISelectHandler
    {
        protected const string PlaceholderImagePath = "Images/Design3/Tiles/image-route-placeholder";
        private static Texture2D defaultBackgroundTexture = null;
        protected Texture2D placeholderTexture = defaultBackgroundTexture;

        protected UICachedRawImageView backgroundImage;       
        private UIView backgroundDimmerOverlay;
        protected UIRawImageView backgroundGradient;

        protected static Texture2D gradientSmall;
        protected static Texture2D gradientLarge;

        protected Color DefaultBackgroundColor = Colors.Design3.NonContextual.DarkInkBlue.Default;

        protected virtual Texture2D BackgroundGradientTexture => 
            LargeTile ? gradientLarge : gradientSmall;

        /// <summary>
        /// Width bands: above 600 is large, above 300 up to 600 is medium, anything else small; 600
        /// itself counts as medium.
        /// </summary>
        protected bool LargeTile => Width > 600;
        protected bool MediumTile => Width > 300 && !LargeTile;
        /// <summary>
        /// Height at the bottom of the tile that the gradient does not cover and that is left out
        /// of the background image area on non-large tiles.
        /// </summary>
        protected virtual float BackgroundBottomMargin => LargeTile ? 0 : 150;
        protected virtual bool ShowBackground => true;
        
        public virtual bool ContentReady => true;
        public Func<bool> DimmedBackground { get; set; }
        /// <summary>
        /// A null callback means no dimming.
        /// </summary>
        protected virtual bool DimBackground => DimmedBackground?.Invoke() == true;

        public ITileContainer Data { get; protected set; }

        public Action Selected;
        protected Action OnButtonClick;

        /// <summary>
        /// The graphic a button should tint: the background image when there is one, otherwise the
        /// tile's own image component.
        /// </summary>
        public UnityEngine.UI.Graphic ButtonTargetGraphic => ShowBackground 
            ? backgroundImage.RawImage.GetComponent<RawImage>() 
            : ImageComponent;

        public virtual void OnClicked()
        {
            OnButtonClick?.Invoke();
        }

        /// <summary>
        /// Replaces any earlier click action; the address is captured and pushed on each click.
        /// </summary>
        protected void SetDetailPageAddress(IScreenAddress address)
        {
            OnButtonClick = () =>
            {
                ScreenSystem.Screens.Push(address);
            };
        }

        protected override void Initialize()
        {
            base.Initialize();

            InitTextures();
            
            if (ShowBackground)
            {
                backgroundImage = Create<UICachedRawImageView>(transform, "backgroundImage");
                // Starts with no URL and the placeholder texture; each later load marks the tile
                // for relayout so the aspect-ratio fit uses the new texture size.
                backgroundImage.Url = null;
                backgroundImage.Loaded += () =>
                {
                    NeedsLayoutChildren = true;
                };
                backgroundImage.Texture = placeholderTexture;
                
                backgroundGradient = Create<UIRawImageView>(transform, "backgroundGradient");
                backgroundGradient.Texture = BackgroundGradientTexture;
            }
            
            backgroundDimmerOverlay = Create<UIView>(transform, "backgroundDimmerOverlay");
            backgroundDimmerOverlay.BackgroundColor = Colors.Design3.SmallTileChallengeGradient;
            // Index 1 keeps the dimmer ahead of the gradient and later children in sibling order,
            // so it draws under them; without a background it goes first.
            backgroundDimmerOverlay.SetSiblingIndex(ShowBackground ? 1 : 0);
            backgroundDimmerOverlay.Active = false;
            
            MaskChildren = true;
        }

        public void ClearBackgroundImage()
        {
            if (ShowBackground)
                SetBackgroundImage(null);
        }

        /// <summary>
        /// Clearing the URL and restoring the placeholder before assigning the new URL keeps the
        /// previous image from staying visible, and a null URL leaves just the placeholder.
        /// </summary>
        protected void SetBackgroundImage(string imageUrl)
        {
            if (!ShowBackground)
            {
                log.Warn($"Tile of type \"{GetType().Name}\" is trying to set background, while it specified \"ShowBackground\" = false!");
                return;
            }
            backgroundImage.Url = null;
            backgroundImage.Texture = placeholderTexture;
            backgroundImage.Url = imageUrl;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutBackground();
        }

        /// <summary>
        /// Runs on every layout so the dimmer follows DimBackground and the tile size; the gradient
        /// height is Height minus the bottom margin, clamped at 0 so short tiles never get a
        /// negative size.
        /// </summary>
        protected virtual void LayoutBackground()
        {
            BackgroundColor = DefaultBackgroundColor;
            backgroundDimmerOverlay.Active = DimBackground;
            backgroundDimmerOverlay.Size = Size;
            backgroundDimmerOverlay.Position = Vector2.zero;

            if (!ShowBackground) return;
            
            LayoutBackgroundToAspectRatio();
            
            backgroundGradient.Texture = BackgroundGradientTexture;
            backgroundGradient.Width = Width;
            backgroundGradient.Height = Mathf.Clamp(Height - BackgroundBottomMargin, 0, 9999);
            backgroundGradient.Left = 0;
            backgroundGradient.Top = 0;
        }

        /// <summary>
        /// Scales the image to cover the area above BackgroundBottomMargin while keeping its aspect
        /// ratio, centered in that area. With no size or no texture it just fills the tile.
        /// </summary>
        protected void LayoutBackgroundToAspectRatio()
        {
            if (!ShowBackground) return;
            
            if (Height <= 0 || Width <= 0 || backgroundImage.Texture == null)
            {
                backgroundImage.Size = Size;
                backgroundImage.Position = Vector2.zero;
                return;
            }
            
            // Clamping to at least 1 keeps the ratio free of division by zero when the margin
            // reaches or exceeds the height.
            var tileWidth = Mathf.Clamp(Width, 1, 9999);
            var tileHeight = Mathf.Clamp(Height - BackgroundBottomMargin, 1, 9999);
            var tileRatio = tileWidth / tileHeight;
            var imageRatio = (float)backgroundImage.Texture.width / backgroundImage.Texture.height;

            var resultImageWidth = tileWidth;
            var resultImageHeight = tileHeight;
            // Example: a 400x500 medium tile has a 400x350 area (ratio about 1.14). A 1000x500
            // image (ratio 2) becomes 700x350 and overflows sideways; a 500x1000 image (ratio 0.5)
            // becomes 400x800 and overflows vertically.
            if (imageRatio > tileRatio)
            {
                resultImageWidth = imageRatio * tileHeight;                
            }
            else
            {
                resultImageHeight = tileWidth / imageRatio;
            }

            backgroundImage.Width = resultImageWidth;
            backgroundImage.Height = resultImageHeight;
            
            backgroundImage.CenterX = Width / 2;
            backgroundImage.CenterY = tileHeight / 2;
            
            // On non-large tiles an image taller than the area is aligned to the area's bottom
            // edge instead of centered, so the overflow extends upward.
            if (!LargeTile && imageRatio < tileRatio)
            {
                backgroundImage.Bottom = tileHeight;
            }
        }

        /// <summary>
        /// Unity's event system calls this when the tile becomes the selected object.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            Selected?.Invoke();
        }

        /// <summary>
        /// Each texture is built only while still null, so only the first Initialize does the work.
        /// The large gradient is 840x480 between two points; the small one is 1 pixel wide and 406
        /// tall, fading from clear to the default background color.
        /// </summary>
        private static void InitTextures()
        {
            if (defaultBackgroundTexture is null)
            {
                defaultBackgroundTexture = Resources.Load<Texture2D>(PlaceholderImagePath);
            }
            
            if (gradientLarge is null)
            {
                gradientLarge = Graphics2DUtils.CreateLinearGradientTexture(
                    840, 480,
                    new Vector2(170, 140), new Vector2(400, 660),
                    new[]
                    {
                        Colors.Design3.LargeTileGradient1,
                        Colors.Design3.LargeTileGradient2
                    });
            }
            
            if (gradientSmall is null)
            {
                gradientSmall = Graphics2DUtils.CreateVerticalLinearGradientTexture(
                    1, 406,
                    new[]
                    {
                        Colors.Clear,
                        Colors.Design3.NonContextual.DarkInkBlue.Default
                    });
            }
        }
    }
}
