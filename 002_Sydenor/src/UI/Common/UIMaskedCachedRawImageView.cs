using UnityEngine;

namespace Sydenor.UI.Common
{
    /// <summary>
    /// A cached remote image drawn through a mask texture, whose alpha cuts the image's shape.
    /// </summary>
    public class UIMaskedCachedRawImageView : UICachedRawImageView
    {
        private static readonly int MaskTextureId = Shader.PropertyToID("_MaskTex");

        private Texture2D maskTexture;

        public Texture2D MaskTexture
        {
            get => maskTexture;
            set
            {
                maskTexture = value;
                var material = RawImage.RawImageComponent.material;
                if (material != null)
                    material.SetTexture(MaskTextureId, value);
            }
        }
    }
}
