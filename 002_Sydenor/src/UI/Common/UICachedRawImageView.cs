/*
 * Displays a MediaCache image in a raw image view. Usually the image is requested through an image
 * service URL that is sized to the view and optionally fitted, aligned and blurred on the service
 * side; alternatively the raw URL is loaded and blurred locally. The Url, Blurred and LoadRawImage
 * setters clear the derived URL and reload, the service URL waits until the view has a positive
 * size, and dimension changes retry it and recompute the fit-in UVs. Only textures the view
 * created, tracked by instance ID, are ever destroyed. With UnloadOnDisable, or on a low memory
 * warning while inactive, the owned texture is freed and reloaded on the next enable, and cache
 * refreshes are ignored until then.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils;
using Sydenor.Backend.Http;
using Sydenor.Backend.Sys.Images;
using Sydenor.Imagor;
using Sydenor.UI.Common.Tiles.Utils;
using UnityEngine;

namespace Sydenor.UI.Common
{
    public class UICachedRawImageView : UIRawImageView
    {
        private const float DefaultRelativeBlurAmount = 0.2f;

        /// <summary>
        /// Blurred images are requested or produced at 30% of the size, so a 200 by 100 view asks
        /// for 60 by 30.
        /// </summary>
        private const float BlurredImageDownsampleRatio = 0.3f;

        public float RelativeBlurAmount { get; set; } = DefaultRelativeBlurAmount;

        public ImagorBuilder.ImageHorizontalAlign HorizontalAlignment { get; set; } = ImagorBuilder.ImageHorizontalAlign.Alignment50;

        public ImagorBuilder.ImageVerticalAlign VerticalAlignment { get; set; } = ImagorBuilder.ImageVerticalAlign.Alignment50;

        public Action Loaded;

        [SerializeField]
        string rawUrl;
        [SerializeField]
        string imageServiceUrl;
        [SerializeField]
        bool fitIn;
        [SerializeField]
        bool blurred;
        [SerializeField]
        bool loadRawImage;

        /// <summary>
        /// Set only when an owned texture was actually freed while inactive. While it is set, loads
        /// and refreshes are held back and OnEnable reloads instead.
        /// </summary>
        bool reloadOnEnable;
        /// <summary>
        /// Zero means the shown texture was not created here and must not be destroyed by this
        /// view.
        /// </summary>
        int lastTextureInstanceID;

        [Header("Debug")]
        [SerializeField]
        bool debugForceReload;

        public bool Blurred
        {
            get { return blurred; }
            set
            {
                if (blurred == value)
                    return;

                blurred = value;
                imageServiceUrl = null;
                UpdateUrlAndReload();
            }
        }

        public bool LoadRawImage
        {
            get { return loadRawImage; }
            set
            {
                if (loadRawImage == value)
                    return;

                loadRawImage = value;
                imageServiceUrl = null;
                UpdateUrlAndReload();
            }
        }

        public bool FitIn
        {
            get { return fitIn; }
            set
            {
                fitIn = value;
                // Only the UVs are recomputed here. The service URL is not cleared, so it keeps
                // the fit-in flag it was built with.
                AdjustUvs();
            }
        }

        public string Url
        {
            get { return rawUrl; }
            set
            {
                if (rawUrl == value)
                    return;

                rawUrl = value;
                imageServiceUrl = null;
                UpdateUrlAndReload();
            }
        }

        /// <summary>
        /// If enabled, texture will be unloaded in OnDisable and reloaded in OnEnable.
        /// </summary>
        public bool UnloadOnDisable { get; set; }

        public bool IsLoaded { get; protected set; }

        public new Texture Texture
        {
            get { return base.Texture; }
            set
            {
                // Frees the owned texture before any new one is shown, then resizes the view for a
                // preserved aspect.
                DestroyTexture();
                base.Texture = value;
                ApplyPreservedAspect();
            }
        }

        private Texture2D defaultTexture;

        /// <summary>
        /// Shown while no image of the URL is loaded.
        /// </summary>
        public Texture2D DefaultTexture
        {
            get => defaultTexture;
            set
            {
                defaultTexture = value;
                // Replaces the shown texture only while no URL image is loaded.
                if (!IsLoaded)
                    Texture = value;
            }
        }

        /// <summary>
        /// Shows a texture loaded from the app's resources instead of a URL image; the view does
        /// not own it, so it is never destroyed here.
        /// </summary>
        public void SetTextureFromResource(Texture2D texture)
        {
            // Clearing Url stops UpdateUrlAndReload at its empty check, so no load can replace
            // this texture, and it is not recorded as owned.
            Url = null;
            Texture = texture;
            IsLoaded = texture != null;
        }

        /// <summary>
        /// At most one of these is set at a time. It holds the fixed side that ApplyPreservedAspect
        /// keeps for every texture.
        /// </summary>
        private float? preservedWidth, preservedHeight;

        /// <summary>
        /// Fixes the width and keeps the height at the texture's aspect, now and for every later
        /// texture.
        /// </summary>
        public void SetWidthPreserveAspect(float width)
        {
            preservedWidth = width;
            preservedHeight = null;
            Width = width;
            ApplyPreservedAspect();
        }

        public void SetHeightPreserveAspect(float height)
        {
            preservedHeight = height;
            preservedWidth = null;
            Height = height;
            ApplyPreservedAspect();
        }

        void ApplyPreservedAspect()
        {
            if (Texture == null || Texture.width <= 0 || Texture.height <= 0)
                return;
            // For example, a preserved width of 300 with a 1200 by 800 texture gives a height of
            // 200.
            if (preservedWidth != null)
                Height = preservedWidth.Value * Texture.height / Texture.width;
            else if (preservedHeight != null)
                Width = preservedHeight.Value * Texture.width / Texture.height;
        }

        void UpdateUrlAndReload()
        {
            if (string.IsNullOrEmpty(rawUrl))
                return;

            if (!loadRawImage)
            {
                if (Height <= 0 || Width <= 0)
                    return;

                imageServiceUrl = GetServiceUrl(rawUrl);
            }

            // While a reload on enable is pending, only the URL is rebuilt and OnEnable performs
            // the load.
            if (!reloadOnEnable)
                ReloadUrl();
        }

        string GetServiceUrl(string rawUrl)
        {
            if (string.IsNullOrEmpty(rawUrl))
                return null;

            var size = blurred ? (Size * BlurredImageDownsampleRatio) : Size;

            ImagorImageSetup image = ImagesUrlBuilder.BuildImage(rawUrl)
                .Resize(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y))
                .FitIn(FitIn)
                .HorizontalAlign(HorizontalAlignment)
                .VerticalAlign(VerticalAlignment);

            if (blurred)
                image = image.Blur(Mathf.RoundToInt(Mathf.Max(size.x, size.y) * RelativeBlurAmount));

            var url = image.ToFullUrl();

            return url;
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            if (!loadRawImage && string.IsNullOrEmpty(imageServiceUrl))
                UpdateUrlAndReload();

            // Fit-in UVs depend on the rect's aspect, so they are recomputed on every size change.
            AdjustUvs();
        }

        int TextureInstanceID
        {
            get { return Texture != null ? Texture.GetInstanceID() : 0; }
        }

        protected override void Awake()
        {
            base.Awake();

            // Registered in Awake and removed in OnDestroy, so the static event does not keep
            // calling a destroyed view.
            LowMemoryWarning.lowMemory += OnLowMemoryWarning;
        }

        protected override void Initialize()
        {
            base.Initialize();

            IsLoaded = false;
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (reloadOnEnable)
            {
                // Reloads only if no texture was assigned while the view was disabled.
                if (Texture == null)
                    ReloadUrl();

                reloadOnEnable = false;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (UnloadOnDisable)
                reloadOnEnable = DestroyTexture();
        }

        protected override void OnDestroy()
        {
            LowMemoryWarning.lowMemory -= OnLowMemoryWarning;
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
            DestroyTexture();
            base.OnDestroy();
        }

        protected override void Update()
        {
            base.Update();

            if (debugForceReload)
            {
                debugForceReload = false;
                imageServiceUrl = null;
                UpdateUrlAndReload();
            }
        }

        void LoadUrlData(byte[] data)
        {
            Texture2D texture = UIUtils.CreateTexture(data, blurred && loadRawImage);
            if (texture == null)
                return;

            SetTexture(texture);

            if (rawUrl is not null && texture.width * texture.height > 1920 * 1080)
                log.Warn("Using suspiciously large ({TextureWidth} x {TextureHeight}) image.\nSource URL: {SourceUrl}\nImage Service URL: {ImageServiceUrl}", texture.width, texture.height, rawUrl, imageServiceUrl);

            IsLoaded = true;
            Loaded?.Invoke();
        }

        protected virtual void SetTexture(Texture2D texture)
        {
            // Service URLs already carry the blur, so local blurring happens only for raw images.
            // Non-readable textures cannot have their pixels read and are shown unblurred.
            if (blurred && loadRawImage)
            {
                if (texture.isReadable)
                {
                    var blurredTexture = ApplyBlur(texture);
                    // ApplyBlur may return its input, so the source is destroyed only when a
                    // different texture replaced it.
                    if (blurredTexture != texture)
                        Destroy(texture);
                    texture = blurredTexture;
                }
                else
                {
                    log.Warn("Cannot apply blur to non-readable texture.");
                }
            }

            Texture = texture;
            
            // Ownership is recorded after assignment, because the Texture setter has already freed
            // the previous owned texture.
            lastTextureInstanceID = TextureInstanceID;
            AdjustUvs();
        }

        void AdjustUvs()
        {
            if (RawImage == null || UvRect == null)
                return;

            // Resets to the full texture, which is stretched over the rect when fit-in is off.
            UvRect = new Rect(0, 0, 1, 1);

            if (!fitIn)
                return;

            if (Texture == null || Texture.width <= 0 || Texture.height <= 0 || Width <= 0 || Height <= 0)
                return;

            float textureRatio = Texture.width / (float)Texture.height;
            float rectRatio = Width / Height;

            // The texture is wider than the rect, so it is fitted to the width and centred
            // vertically. For a 200 by 100 texture in a 100 by 100 rect, the fitted height is 50,
            // the gap is 25, and the UV rect is y from -0.5 with height 2.
            if (textureRatio > rectRatio)
            {
                var textureOverscan = Width / textureRatio;
                var height = (Height - textureOverscan) / 2;
                UvRect = new Rect(0, -height / textureOverscan, 1, Height / textureOverscan);
            }
            else
            {
                // The texture is taller than the rect, so it is fitted to the height. For a 100 by
                // 200 texture in a 100 by 100 rect, the fitted width is 50 and the UV rect is x
                // from -0.5 with width 2.
                var textureOverscan = Height * textureRatio;
                var width = (Width - textureOverscan) / 2;
                UvRect = new Rect(-width / textureOverscan, 0, Width / textureOverscan, 1);
            }
        }

        Texture2D ApplyBlur(Texture2D texture)
        {
            Vector2 size = new(texture.width, texture.height);
            size *= BlurredImageDownsampleRatio;
            var downsampledDimensions = new Vector2Int(Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y));
            // A 1000 by 500 texture is downsampled to 300 by 150, and the blur amount is 300 times
            // 0.2 times 0.33, which is 19.8.
            var blurAmount = Mathf.Max(downsampledDimensions.x, downsampledDimensions.y) * RelativeBlurAmount * 0.33f;
            return TextureBlur.GetBlurredTexture(texture, downsampledDimensions, blurAmount);
        }

        void ReloadUrl()
        {
            var url = loadRawImage ? rawUrl : imageServiceUrl;

            IsLoaded = false;
            // IsLoaded stays false when no usable URL exists, for example when the service URL
            // still waits for a positive size.
            if (string.IsNullOrEmpty(url))
                return;

            var data = MediaCache.Get(url);
            LoadUrlData(data);
        }

        bool DestroyTexture()
        {
            // Returns true only when the owned texture was freed, which callers use to decide
            // whether a reload is needed.
            if (lastTextureInstanceID != 0 && TextureInstanceID == lastTextureInstanceID)
            {
                if (Texture != null)
                    Destroy(Texture);

                lastTextureInstanceID = 0;
                return true;
            }

            return false;
        }

        void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            var url = loadRawImage ? rawUrl : imageServiceUrl;
            if (e.Url != url)
                return;

            // A pending reload means the texture was freed on purpose. OnEnable fetches the
            // current data from the cache instead.
            if (reloadOnEnable)
                return;

            LoadUrlData(e.Data);
        }

        void OnLowMemoryWarning()
        {
            // Only inactive views release their texture. A view already waiting to reload owns
            // nothing to free.
            if (ActiveInHierarchy || reloadOnEnable) 
                return;
            
            reloadOnEnable = DestroyTexture();
            if (reloadOnEnable) 
                log.Info("Releasing view's texture because of low memory warning.");
        }
    }
}
