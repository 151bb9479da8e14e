using Newtonsoft.Json;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using Sydenor.UI.UnityAdapter.LocalNotification;
using UnityEngine;

namespace Sydenor.Backend.Storage.RemoteStorage.Model
{
    /// <summary>
    /// Keeps an image as PNG bytes with its size, so it can be stored and rebuilt.
    /// </summary>
    public class RemoteStorageImageItem
    {
        public byte[] Binary { get; }
        public int Width { get; }
        public int Height { get; }

        public RemoteStorageImageItem(Texture2D image)
        {
            Binary = image.EncodeToPNG();
            Width = image.width;
            Height = image.height;
        }

        /// <summary>
        /// Returns null when the bytes cannot be decoded; LoadImage then sets the size from the
        /// image itself.
        /// </summary>
        public Texture2D CreateTexture2D()
        {
            Texture2D texture = new Texture2D(Width, Height);
            if (!texture.LoadImage(Binary))
                return null;

            return texture;
        }
    }
}
