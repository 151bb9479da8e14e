/*
 * Extends the remote image with a mode that frees the loaded texture while keeping the url. While
 * the mode is on, downloads are blocked and any texture that arrives, for example from a cache
 * refresh, is destroyed right after it is set. Turning the mode off reloads from the url.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Image
{
    public class ResourceSavingBasicRemoteImage : BasicRemoteImage
    {
        bool resourceSavingMode = false;

        public bool ResourceSavingMode
        {
            get => resourceSavingMode;
            set
            {
                if (resourceSavingMode == value)
                {
                    return;
                }

                resourceSavingMode = value;
                if (resourceSavingMode)
                {
                    SavingModeOn();
                }
                else
                {
                    SavingModeOff();
                }
            }
        }

        protected override void SetTexture(Texture2D texture)
        {
            // The base sets IsLoaded and raises ImageLoaded before the texture is dropped, so
            // IsLoaded stays true with no texture shown.
            base.SetTexture(texture);
            if (resourceSavingMode)
            {
                SavingModeOn();
            }
        }

        protected override void DownloadImage()
        {
            // This blocks every download path in the base, including the retries from layout and
            // attach.
            if (!resourceSavingMode)
            {
                base.DownloadImage();
            }
        }

        void SavingModeOn()
        {
            if (loadedImage == null)
            {
                return;
            }
            
            // The background is cleared before the texture is destroyed, so the element holds no
            // destroyed texture. IsLoaded is left as it is, and ReloadUrl later uses it to restore
            // the default image.
            style.backgroundImage = new StyleBackground(StyleKeyword.Null);
            Object.Destroy(loadedImage);
            loadedImage = null;
        }

        void SavingModeOff()
        {
            // With no url there is nothing to reload, and the background stays cleared.
            if (!string.IsNullOrEmpty(url))
            {
                ReloadUrl();
            }
        }

        public new class UxmlFactory : UxmlFactory<ResourceSavingBasicRemoteImage, UxmlTraits>
        {
        }

        public new class UxmlTraits : BasicRemoteImage.UxmlTraits
        {
        }
    }
}
