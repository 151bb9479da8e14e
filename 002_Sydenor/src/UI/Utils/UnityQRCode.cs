using UnityEngine;

namespace QRCoder
{
    /// <summary>
    /// Draws a QR code into a texture: each module is a square of pixelsPerModule pixels, dark
    /// modules black on white. Row 0 of the module matrix is the top row of the image.
    /// </summary>
    public class UnityQRCode : AbstractQRCode
    {
        public UnityQRCode(QRCodeData data) : base(data)
        {
        }

        public Texture2D GetGraphic(int pixelsPerModule)
        {
            var matrix = QrCodeData.ModuleMatrix;
            var size = matrix.Count * pixelsPerModule;
            var pixels = new Color[size * size];
            for (var y = 0; y < size; y++)
            {
                var row = matrix[(size - 1 - y) / pixelsPerModule];
                for (var x = 0; x < size; x++)
                    pixels[y * size + x] = row[x / pixelsPerModule] ? Color.black : Color.white;
            }

            var texture = new Texture2D(size, size);
            texture.SetPixels(pixels);
            texture.Apply();
            return texture;
        }
    }
}
