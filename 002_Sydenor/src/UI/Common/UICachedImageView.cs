/*
 * Shows an image fetched through MediaCache, using either the URL as given or, by default, a
 * resize request sized to the view's current width and height. Setting Url or LoadRawImage clears
 * the derived URL and reloads. The resized URL cannot be built until the view has a positive size,
 * so a later dimension change tries again. Refreshed cache entries that match the current URL
 * replace the sprite. Textures the view creates are tracked by instance ID so that only those are
 * destroyed when replaced or when the view is destroyed.
 */
using System;
using PeldaRia.UI;
using PeldaRia.Utils;
using Sydenor.Backend.Http;
using Sydenor.Backend.Sys.Images;
using UnityEngine;

namespace Sydenor.UI.Common
{
    public class UICachedImageView : UIImageView
    {
        public Action Loaded;

        string rawUrl;
        string imageServiceUrl;

        /// <summary>
        /// Instance ID of the texture this view created from downloaded bytes. Zero means the shown
        /// texture is not owned here.
        /// </summary>
        int lastTextureInstanceID;
        bool loadRawImage;

        public bool LoadRawImage
        {
            get { return loadRawImage; }
            set
            {
                if (loadRawImage == value)
                    return;

                loadRawImage = value;
                // Clearing the derived URL lets a later dimension change rebuild it if the size is
                // not valid yet.
                imageServiceUrl = null;
                UpdateUrlAndReload();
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

        public bool IsLoaded { get; private set; }

        public bool PreserveAspect
        {
            get => Image.PreserveAspect;
            set => Image.PreserveAspect = value;
        }

        public new Sprite Sprite
        {
            get { return base.Sprite; }
            set
            {
                // Frees the previously loaded texture before any sprite is assigned, including
                // sprites set from outside the class.
                DestroyTexture();
                base.Sprite = value;
            }
        }

        void UpdateUrlAndReload()
        {
            if (string.IsNullOrEmpty(rawUrl))
                return;

            if (!loadRawImage)
            {
                // Resizing needs positive dimensions. Returning here leaves imageServiceUrl empty,
                // so OnRectTransformDimensionsChange tries again.
                if (Height <= 0 || Width <= 0)
                    return;

                imageServiceUrl = GetServiceUrl(rawUrl);
            }

            ReloadUrl();
        }

        string GetServiceUrl(string rawUrl)
        {
            if (string.IsNullOrEmpty(rawUrl))
                return null;

            var url = ImagesUrlBuilder.BuildImage(rawUrl)
                .Resize(Mathf.RoundToInt(Width), Mathf.RoundToInt(Height))
                .ToFullUrl();

            return url;
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            // Retries only while no resized URL exists, so later size changes keep the URL built
            // for the first valid size.
            if (!loadRawImage && string.IsNullOrEmpty(imageServiceUrl))
                UpdateUrlAndReload();
        }

        int TextureInstanceID
        {
            get { return Sprite != null && Sprite.texture != null ? Sprite.texture.GetInstanceID() : 0; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            IsLoaded = false;
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
        }

        protected override void OnDestroy()
        {
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
            DestroyTexture();
            base.OnDestroy();
        }

        void LoadUrlData(byte[] data)
        {
            Sprite sprite = UIUtils.CreateSprite(data);
            if (sprite == null)
                return;

            Sprite = sprite;
            // Records ownership after the Sprite setter has already freed the previous owned
            // texture.
            lastTextureInstanceID = TextureInstanceID;

            Texture2D texture = sprite.texture;
            // Warns when the decoded area exceeds 1920 by 1080 pixels, for example a 2560 by 1440
            // image.
            if (texture != null && rawUrl is not null && texture.width * texture.height > 1920 * 1080)
                log.Warn("Using suspiciously large ({TextureWidth} x {TextureHeight}) image.\nSource URL: {SourceUrl}\nImage service URL: {ImageServiceUrl}", texture.width, texture.height, rawUrl, imageServiceUrl);

            IsLoaded = true;
            Loaded?.Invoke();
        }

        void ReloadUrl()
        {
            var url = loadRawImage ? rawUrl : imageServiceUrl;

            IsLoaded = false;
            if (string.IsNullOrEmpty(url))
                return;

            var data = MediaCache.Get(url);
            LoadUrlData(data);
        }

        void DestroyTexture()
        {
            // Destroys only when the current texture is still the one this view created, so
            // textures assigned from outside are left alone.
            if (lastTextureInstanceID != 0 && TextureInstanceID == lastTextureInstanceID)
            {
                if (Sprite != null && Sprite.texture != null)
                    Destroy(Sprite.texture);

                lastTextureInstanceID = 0;
            }
        }

        void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            var url = loadRawImage ? rawUrl : imageServiceUrl;
            // Events for other URLs, or for a URL this view has since moved away from, are
            // ignored.
            if (e.Url != url)
                return;

            LoadUrlData(e.Data);
        }
    }
}
