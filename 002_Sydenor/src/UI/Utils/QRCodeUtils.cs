/*
 * Encodes a text as a QR code with error correction level Q and renders it into a Unity texture at
 * 20 pixels per module.
 */
using QRCoder;
using UnityEngine;

namespace Sydenor.UI.Utils
{
    public static class QRCodeUtils
    {
        public static Texture2D GetQRTexture(string text)
        {
            QRCodeGenerator qrGenerator = new QRCodeGenerator();
            QRCodeData qrCodeData = qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
            UnityQRCode qrCode = new UnityQRCode(qrCodeData);
            var texture = qrCode.GetGraphic(20);

            return texture;
        }
    }
}
