// Stand-in for NetCoreThumbor: builds thumbor image-service URLs (resize, fit-in, alignment, blur), signed when a key is given; plus the alignment enums the app names.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace NetCoreThumbor
{
    public class Thumbor
    {
        public enum ImageHorizontalAlign
        {
            Left,
            Center,
            Right
        }

        public enum ImageVerticalAlign
        {
            Top,
            Middle,
            Bottom
        }

        private readonly string serverUrl;
        private readonly string secretKey;

        public Thumbor(string serverUrl, string secretKey = null)
        {
            this.serverUrl = (serverUrl ?? throw new ArgumentNullException(nameof(serverUrl))).TrimEnd('/');
            this.secretKey = secretKey;
        }

        public ThumborImage BuildImage(string imageUrl) => new ThumborImage(this, imageUrl);

        internal string ToFullUrl(string path)
        {
            if (string.IsNullOrEmpty(secretKey)) return $"{serverUrl}/unsafe/{path}";
            using var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secretKey));
            var hash = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(path))).Replace('+', '-').Replace('/', '_');
            return $"{serverUrl}/{hash}/{path}";
        }
    }

    public class ThumborImage
    {
        private readonly Thumbor thumbor;
        private readonly string imageUrl;
        private int width;
        private int height;
        private bool fitIn;
        private Thumbor.ImageHorizontalAlign horizontalAlign = Thumbor.ImageHorizontalAlign.Center;
        private Thumbor.ImageVerticalAlign verticalAlign = Thumbor.ImageVerticalAlign.Middle;
        private int blur;

        internal ThumborImage(Thumbor thumbor, string imageUrl)
        {
            this.thumbor = thumbor;
            this.imageUrl = imageUrl ?? throw new ArgumentNullException(nameof(imageUrl));
        }

        public ThumborImage Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            return this;
        }

        public ThumborImage FitIn(bool fitIn = true)
        {
            this.fitIn = fitIn;
            return this;
        }

        public ThumborImage HorizontalAlign(Thumbor.ImageHorizontalAlign align)
        {
            horizontalAlign = align;
            return this;
        }

        public ThumborImage VerticalAlign(Thumbor.ImageVerticalAlign align)
        {
            verticalAlign = align;
            return this;
        }

        public ThumborImage Blur(int radius)
        {
            blur = radius;
            return this;
        }

        // Path order of the image service: fit-in, size, alignment, filters, image.
        public string ToFullUrl()
        {
            var parts = new List<string>();
            if (fitIn) parts.Add("fit-in");
            if (width > 0 || height > 0) parts.Add($"{width}x{height}");
            if (horizontalAlign != Thumbor.ImageHorizontalAlign.Center) parts.Add(horizontalAlign == Thumbor.ImageHorizontalAlign.Left ? "left" : "right");
            if (verticalAlign != Thumbor.ImageVerticalAlign.Middle) parts.Add(verticalAlign == Thumbor.ImageVerticalAlign.Top ? "top" : "bottom");
            if (blur > 0) parts.Add($"filters:blur({blur})");
            parts.Add(Uri.EscapeDataString(imageUrl));
            return thumbor.ToFullUrl(string.Join("/", parts));
        }
    }
}
