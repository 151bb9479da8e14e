/*
 * Shows an image from MediaCache as the element's background and shows DefaultImage while nothing
 * is loaded. For the dynamic modes it also sizes one dimension to keep the image's aspect ratio.
 * Setting Url calls ReloadUrl, which goes through DownloadImage, MediaCache.Get and LoadUrlData to
 * SetTexture. SetTexture stores the texture, records its size, raises ImageLoaded and lays the
 * element out. If the cache is not ready, geometry changes and panel attaches retry while a url is
 * set and the loading and IsLoaded flags are both false. A cache refresh for the same url swaps
 * the texture, and detaching destroys the texture and resets both flags so a later attach loads
 * again.
 */
using Sydenor.UI.Common;
using System;
using NLog;
using Sydenor.Backend.Http;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Image
{
    public class BasicRemoteImage : VisualElement
    {
        public enum ScalingMode
        {
            Stretch,
            Fill,
            Fit,
            DynamicHeight,
            DynamicWidth
        }

        public event Action ImageLoaded;
        public bool IsLoaded { get; private set; }

        protected string url;

        public string Url
        {
            get => url;
            set
            {
                // Assigning the current url does nothing, which avoids a reload and a second
                // download.
                if (url == value)
                {
                    return;
                }
                url = value;
                ReloadUrl();
            }
        }

        protected ScalingMode scaleMode;

        public ScalingMode ScaleMode
        {
            get => scaleMode;
            set
            {
                if (scaleMode == value)
                {
                    return;
                }

                scaleMode = value;
                // Both dynamic modes stretch to fill. LayoutImage sizes the element to the image's
                // ratio, so the stretch does not distort it.
                style.unityBackgroundScaleMode = value switch
                {
                    ScalingMode.Stretch => UnityEngine.ScaleMode.StretchToFill,
                    ScalingMode.Fill => UnityEngine.ScaleMode.ScaleAndCrop,
                    ScalingMode.Fit => UnityEngine.ScaleMode.ScaleToFit,
                    ScalingMode.DynamicHeight => UnityEngine.ScaleMode.StretchToFill,
                    ScalingMode.DynamicWidth => UnityEngine.ScaleMode.StretchToFill,
                    _ => UnityEngine.ScaleMode.StretchToFill
                };
            }
        }

        public Vector2 ImageSize { get; private set; }

        private Texture2D defaultImage;

        /// <summary>
        /// Shown while no image is loaded.
        /// </summary>
        public Texture2D DefaultImage
        {
            get => defaultImage;
            set
            {
                defaultImage = value;
                // The default is applied at once only while nothing is loaded. Assigning null
                // leaves the current background unchanged.
                if (!IsLoaded && value != null)
                {
                    style.backgroundImage = value;
                }
            }
        }

        protected Texture2D loadedImage;
        protected bool loading = false;

        public BasicRemoteImage()
        {
            // The handler is subscribed here, removed on detach and added again on attach, so a
            // detached element gets no refreshes.
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
            // Each layout pass resizes the element and also retries a download that has not
            // started yet.
            RegisterCallback<GeometryChangedEvent>(_ => LayoutImage());
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
        }

        public void ResetImage()
        {
            Url = null;
        }

        void OnDetachFromPanel(DetachFromPanelEvent _)
        {
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
            // The flags are reset so the attach handler's check lets the next attach download
            // again. The element owns the loaded texture, so it destroys it here.
            IsLoaded = false;
            loading = false;
            if (loadedImage != null)
            {
                style.backgroundImage = new StyleBackground(StyleKeyword.Null);
                UnityEngine.Object.Destroy(loadedImage);
                loadedImage = null;
            }
        }

        void OnAttachToPanel(AttachToPanelEvent _)
        {
            // The handler is removed before it is added. The constructor has already subscribed,
            // so this keeps the first attach from adding a second copy.
            MediaCache.ItemRefreshed -= MediaCache_ItemRefreshed;
            MediaCache.ItemRefreshed += MediaCache_ItemRefreshed;
            //프로퍼티 초기화 타이밍보다 어태치 타이밍이 늦는 경우도 있어 한번 더 확인
            if (!string.IsNullOrEmpty(url) && !loading && !IsLoaded)
            {
                ReloadUrl();
            }
        }

        protected void ReloadUrl()
        {
            // A loaded texture stays in loadedImage after this and is destroyed when SetTexture
            // replaces it or on detach.
            if (IsLoaded)
            {
                style.backgroundImage = defaultImage != null ? defaultImage : new StyleBackground(StyleKeyword.Null);
            }
            IsLoaded = false;
            // Clearing loading lets a new download start, and for an empty url the element just
            // keeps showing the default.
            loading = false;

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            DownloadImage();
        }

        void LayoutImage()
        {
            // While not loaded, a layout pass starts the download if a url is set and none is in
            // progress, then skips sizing.
            if (!IsLoaded)
            {
                if (!string.IsNullOrEmpty(url) && !loading)
                {
                    DownloadImage();
                }
                return;
            }

            // A zero size means no texture has been measured, and it would also divide by zero
            // below.
            if (ImageSize == Vector2.zero)
            {
                return;
            }
            var size = contentRect.size;

            if (scaleMode == ScalingMode.DynamicHeight)
            {
                // float.IsNormal rejects NaN, infinity, zero and subnormal widths, and widths
                // under one pixel are skipped until a later layout.
                if (!float.IsNormal(size.x) || size.x < 1)
                {
                    return; // invalid size, wait for more layout
                }

                // Example: a 300 px wide element with a 1200x800 image gets 300 * 800 / 1200 = 200
                // px height.
                var heightVal = size.x * ImageSize.y / ImageSize.x;
                // Setting the height raises another GeometryChangedEvent. The 0.5 px tolerance
                // stops the element from resizing itself again and again.
                if (Mathf.Abs(heightVal - resolvedStyle.height) > 0.5f)
                {
                    // update size
                    style.height = heightVal;
                }
            }
            else if (scaleMode == ScalingMode.DynamicWidth)
            {
                if (!float.IsNormal(size.y) || size.y < 1)
                {
                    return; // invalid size, wait for more layout
                }

                // Example: a 100 px tall element with a 400x200 image gets 100 * 400 / 200 = 200
                // px width.
                var widthVal = size.y * ImageSize.x / ImageSize.y;
                if (Mathf.Abs(widthVal - resolvedStyle.width) > 0.5f)
                {
                    // update size
                    style.width = widthVal;
                }
            }
        }

        protected virtual void DownloadImage()
        {
            // When the cache is not ready, loading stays false so a later attach or layout can try
            // again.
            if (!MediaCache.Ready)
            {
                return;
            }
            // loading is set before the fetch. If the texture cannot be created, it stays true
            // while IsLoaded stays false, so layout passes do not retry until ReloadUrl runs.
            loading = true;
            var data = MediaCache.Get(url);
            LoadUrlData(data);
        }

        void LoadUrlData(byte[] data)
        {
            var tex = UIUtils.CreateTexture(data);
            if (tex == null)
            {
                return;
            }

            SetTexture(tex);
        }

        protected virtual void SetTexture(Texture2D texture)
        {
            // The old texture is destroyed only after the new one is shown, and only when it is a
            // different object.
            var previous = loadedImage;
            loadedImage = texture;
            ImageSize = new Vector2(texture.width, texture.height);
            style.backgroundImage = texture;
            if (previous != null && previous != texture)
            {
                UnityEngine.Object.Destroy(previous);
            }
            // IsLoaded is set before the event and the layout call, so handlers and LayoutImage
            // see the loaded state and the new ImageSize.
            IsLoaded = true;
            ImageLoaded?.Invoke();
            LayoutImage();
        }

        void MediaCache_ItemRefreshed(object sender, MediaCacheEventArgs e)
        {
            // Refreshes for other urls are ignored, and so are refreshes while the element has no
            // panel.
            if (e.Url != url || panel == null)
            {
                return;
            }

            LoadUrlData(e.Data);
        }

        public new class UxmlFactory : UxmlFactory<BasicRemoteImage, UxmlTraits>
        {
        }

        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            UxmlStringAttributeDescription m_Url = new() { name = "url" };
            /// <summary>
            /// The UXML default is Fill, so elements built from UXML get ScaleAndCrop unless they
            /// set the attribute.
            /// </summary>
            UxmlEnumAttributeDescription<ScalingMode> m_scaleMode = new() { name = "scale-mode", defaultValue = ScalingMode.Fill };

            public override System.Collections.Generic.IEnumerable<UxmlChildElementDescription>
                uxmlChildElementsDescription
            {
                // The element accepts no UXML children.
                get { yield break; }
            }

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);

                var element = (BasicRemoteImage)ve;

                // Setting Url can start a download at once, before ScaleMode is applied on the
                // next line.
                element.Url = m_Url.GetValueFromBag(bag, cc);
                element.ScaleMode = m_scaleMode.GetValueFromBag(bag, cc);
            }
        }
    }
}
