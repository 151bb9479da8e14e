/*
 * Shows an image fetched from the image server at the element's current content size, with
 * optional fit-in, alignment and blur, as the element's background. Each setter that changes the
 * request calls ReloadUrl, which drops the built request URL and forces ReloadImage. ReloadImage
 * waits until MediaCache is ready and layout gives a real size, records that size, builds the
 * request URL and fetches its bytes from MediaCache. LoadUrlData and SetTexture then decode the
 * bytes and swap the texture in. MediaCache refresh events for the same request URL feed the same
 * path, and detach frees the texture until the next attach.
 */
using Sydenor.UI.Common;
using System;
using NetCoreThumbor;
using Sydenor.Backend.Http;
using Sydenor.Backend.Sys.Thumbor;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Image
{
    /// <summary>
    /// Loads an image resized on the image server to the element's current content size, with
    /// optional fit-in, alignment and blur.
    /// </summary>
    public class RemoteImage : VisualElement
    {
        /// <summary>
        /// Blur radius as a fraction of the larger requested dimension.
        /// </summary>
        public float RelativeBlurAmount { get; set; } = 0.2f;
        /// <summary>
        /// Blurred images are requested at this scale, since blur hides the missing detail and the
        /// download is smaller.
        /// </summary>
        const float BlurredImageDownsampleRatio = 0.3f;
        /// <summary>
        /// In GetThumborUrl only Left and Right map to their server values; any other value
        /// requests Center.
        /// </summary>
        public enum HorizontalAlign
        {
            Left,
            Center,
            Right,
        }
        
        /// <summary>
        /// In GetThumborUrl only Top and Bottom map to their server values; any other value
        /// requests Middle.
        /// </summary>
        public enum VerticalAlign
        {
            Top,
            Middle,
            Bottom
        }

        /// <summary>
        /// Raised after each texture decoded from downloaded or refreshed data, and by
        /// SetImageSource when it is given a local texture.
        /// </summary>
        public event Action ImageLoaded;
        /// <summary>
        /// Cleared by ReloadUrl and detach; OnAttachToPanel forces a fresh request whenever this is
        /// false.
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Null means no request exists for the current settings, which lets non-forced ReloadImage
        /// calls fetch; it is also the key matched by refresh events.
        /// </summary>
        string thumborUrl;
        /// <summary>
        /// Content size recorded when the request is made; GetThumborUrl reads it for the resize
        /// dimensions.
        /// </summary>
        Vector2 lastSize = Vector2.zero;
        
        string url;

        public string Url
        {
            get => url;
            set
            {
                if (url == value)
                {
                    return;
                }
                url = value;
                ReloadUrl();
            }
        }
        
        
        bool fitIn;
        public bool FitIn
        {
            get => fitIn;
            set
            {
                if (fitIn == value)
                {
                    return;
                }
                fitIn = value;
                ReloadUrl();
            }
        }

        bool blurred;
        public bool Blurred
        {
            get => blurred;
            set
            {
                if (blurred == value)
                {
                    return;
                }

                blurred = value;
                ReloadUrl();
            }
        }

        HorizontalAlign horizontalAlignment = HorizontalAlign.Center;
        public HorizontalAlign HorizontalAlignment
        {
            get => horizontalAlignment;
            set
            {
                if (horizontalAlignment == value)
                {
                    return;
                }

                horizontalAlignment = value;
                ReloadUrl();
            }
        }

        VerticalAlign verticalAlignment = VerticalAlign.Middle;
        public VerticalAlign VerticalAlignment
        {
            get => verticalAlignment;
            set
            {
                if (verticalAlignment == value)
                {
                    return;
                }

                verticalAlignment = value;
                ReloadUrl();
            }
        }

        /// <summary>
        /// Owned by this element and destroyed when replaced or on detach. A texture passed to
        /// SetImageSource is never stored here, so this element never destroys it.
        /// </summary>
        Texture2D loadedImage;

        public RemoteImage()
        {
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;

            // Geometry changes only fetch while no image URL has been built yet; later resizes do
            // not request a new size.
            RegisterCallback<GeometryChangedEvent>(_ => ReloadImage());
            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        /// <summary>
        /// thumborUrl is kept here, but the next attach still forces a new request because IsLoaded
        /// is now false.
        /// </summary>
        void OnDetachFromPanel(DetachFromPanelEvent _)
        {
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
            IsLoaded = false;
            if (loadedImage != null)
            {
                style.backgroundImage = new StyleBackground(StyleKeyword.Null);
                UnityEngine.Object.Destroy(loadedImage);
                loadedImage = null;
            }
        }

        void OnAttachToPanel(AttachToPanelEvent _)
        {
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
            // A loaded element makes a non-forced call, which returns early because thumborUrl is
            // already set.
            ReloadImage(force: !IsLoaded);
        }

        public new class UxmlFactory : UxmlFactory<RemoteImage, UxmlTraits>
        {
        }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            UxmlStringAttributeDescription m_Url = new() {name = "url"};
            UxmlBoolAttributeDescription m_FitIn = new() { name = "fit-in", defaultValue = false };
            UxmlBoolAttributeDescription m_Blurred = new() { name = "blurred", defaultValue = false };
            UxmlEnumAttributeDescription<HorizontalAlign> m_HorizontalAlignment = new()
                {name = "horizontal-alignment", defaultValue = HorizontalAlign.Center};
            UxmlEnumAttributeDescription<VerticalAlign> m_VerticalAlignment = new()
                {name = "vertical-alignment", defaultValue = VerticalAlign.Middle};

            public override System.Collections.Generic.IEnumerable<UxmlChildElementDescription>
                uxmlChildElementsDescription
            {
                get { yield break; }
            }

            /// <summary>
            /// Each assignment goes through a property setter and may call ReloadUrl. Before layout
            /// the size check in ReloadImage stops the fetch, and the first geometry change then
            /// makes the request.
            /// </summary>
            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);

                var element = (RemoteImage) ve;

                element.Url = m_Url.GetValueFromBag(bag, cc);
                element.FitIn = m_FitIn.GetValueFromBag(bag, cc);
                element.Blurred = m_Blurred.GetValueFromBag(bag, cc);
                element.HorizontalAlignment = m_HorizontalAlignment.GetValueFromBag(bag, cc);
                element.VerticalAlignment = m_VerticalAlignment.GetValueFromBag(bag, cc);
            }
        }

#region Methods

        /// <summary>
        /// ReloadUrl clears the background when something was loaded, but loadedImage stays until
        /// it is replaced or the element detaches.
        /// </summary>
        public void ResetImage()
        {
            Url = null;
        }

        /// <summary>
        /// Shows the image at the URL, or, without a URL, the given local texture; with neither,
        /// the style's own background comes back.
        /// </summary>
        public void SetImageSource(string imageUrl, Texture2D texture = null)
        {
            // The setter runs ReloadUrl first; with a non-empty URL the download path then owns
            // the background.
            Url = imageUrl;
            if (!string.IsNullOrEmpty(imageUrl))
            {
                return;
            }

            // With no URL, IsLoaded reports whether a local texture is shown, so attach does not
            // treat it as missing.
            IsLoaded = texture != null;
            style.backgroundImage = texture != null ? new StyleBackground(texture) : new StyleBackground(StyleKeyword.Null);
            if (texture != null)
            {
                ImageLoaded?.Invoke();
            }
        }

        /// <summary>
        /// A null URL and no texture leave the background style set to null.
        /// </summary>
        public void ResetToDefault() => SetImageSource(null);

        void ReloadUrl()
        {
            // The background is only cleared when an image was shown, so a background from the
            // style sheet or SetImageSource stays in place.
            if (IsLoaded)
            {
                style.backgroundImage = new StyleBackground(StyleKeyword.Null);
            }
            // Clearing thumborUrl lets ReloadImage build a new request URL from the current
            // settings.
            thumborUrl = null;
            IsLoaded = false;

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            ReloadImage(force: true);
        }
        
        /// <summary>
        /// Forced calls still return early on an empty URL, an unready cache or an unusable size.
        /// In those cases thumborUrl stays null, so the next geometry change retries.
        /// </summary>
        void ReloadImage(bool force = false)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            if (!MediaCache.Ready)
            {
                return;
            }

            var rect = contentRect;
            var size = rect.size;
            
            // The server needs a real pixel size, so wait until layout gives at least 1x1.
            if (!float.IsNormal(size.x) || !float.IsNormal(size.y) || size.x < 1 || size.y < 1)
            {
                return;
            }

            // Without force, an image already requested for this element is not fetched again.
            if (!force && !string.IsNullOrEmpty(thumborUrl))
            {
                return;
            }

            // This must come before GetThumborUrl, which reads lastSize rather than the local
            // size.
            lastSize = size;
            thumborUrl = GetThumborUrl(url);
            DownloadImage();
        }

        string GetThumborUrl(string rawUrl)
        {
            if (string.IsNullOrEmpty(rawUrl))
            {
                return null;
            }
            
            // Unblurred requests use the content size as is; 0.3 applies only when blurred.
            float ratio = 1F;
            if (blurred)
            {
                ratio = RemoteImage.BlurredImageDownsampleRatio;
            }

            // Example: a 400x200 box when blurred requests 120x60 with blur radius
            // round(120*0.2)=24.
            var imageSize = lastSize * ratio;

            var image = SydenorThumbor.BuildImage(rawUrl)
                        .Resize(Mathf.RoundToInt(imageSize.x),
                        Mathf.RoundToInt(imageSize.y))
                        .FitIn(fitIn)
                        .HorizontalAlign(horizontalAlignment switch
                        {
                            HorizontalAlign.Left => Thumbor.ImageHorizontalAlign.Left,
                            HorizontalAlign.Right => Thumbor.ImageHorizontalAlign.Right,
                            _ => Thumbor.ImageHorizontalAlign.Center
                        })
                        .VerticalAlign(verticalAlignment switch
                        {
                            VerticalAlign.Top => Thumbor.ImageVerticalAlign.Top,
                            VerticalAlign.Bottom => Thumbor.ImageVerticalAlign.Bottom,
                            _ => Thumbor.ImageVerticalAlign.Middle
                        });
            
            if (blurred)
            {
                // The radius scales with the larger requested side, so wide and tall boxes get
                // comparable blur.
                image = image.Blur(Mathf.RoundToInt(Mathf.Max(imageSize.x, imageSize.y) * RelativeBlurAmount));
            }

            // The full URL is both the MediaCache key for the download and the value matched in
            // MediaCache_ItemRefreshed.
            return image.ToFullUrl();
        }

        void DownloadImage()
        {
            // Logs every request with the recorded size, the raw URL and the built URL.
            Debug.Log($"Reloading image {lastSize} \"{Url}\" - \"{thumborUrl}\"");
            var data = MediaCache.Get(thumborUrl);
            LoadUrlData(data);
        }

        void LoadUrlData(byte[] data)
        {
            var tex = UIUtils.CreateTexture(data);
            // On undecodable data nothing changes and IsLoaded stays false. Because thumborUrl is
            // already set, geometry changes do not retry. Only a matching refresh event, a setter
            // change or a reattach fetches again.
            if (tex == null)
            {
                return;
            }

            SetTexture(tex);
        }

        void SetTexture(Texture2D texture)
        {
            var previous = loadedImage;
            loadedImage = texture;
            // IsLoaded is set before ImageLoaded fires, so handlers see true.
            IsLoaded = true;
            style.backgroundImage = texture;
            if (previous != null && previous != texture)
            {
                // The old texture is destroyed only after the background points at the new one.
                // The identity check keeps the same texture from being destroyed while in use.
                UnityEngine.Object.Destroy(previous);
            }
            ImageLoaded?.Invoke();
        }

        void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            // Refresh events are matched against the resized server URL, not the raw one.
            if (e.Url != thumborUrl || panel == null)
            {
                return;
            }

            LoadUrlData(e.Data);
        }
        #endregion
    }
}
