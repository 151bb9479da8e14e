// Stand-in for the app maker's Sydenor.iMAGOR library: builds imagor image-service URLs (resize, fit-in, alignment, blur), signed when a secret is given.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Sydenor.Imagor
{
    public class ImagorBuilder
    {
        public enum ImageHorizontalAlign
        {
            Alignment0,
            Alignment50,
            Alignment100
        }

        public enum ImageVerticalAlign
        {
            Alignment0,
            Alignment50,
            Alignment100
        }

        private readonly string serverUrl;
        private readonly string secret;

        public ImagorBuilder(string serverUrl, string secret = null)
        {
            this.serverUrl = (serverUrl ?? throw new ArgumentNullException(nameof(serverUrl))).TrimEnd('/');
            this.secret = secret;
        }

        public ImagorImageSetup BuildImage(string imageUrl) => new ImagorImageSetup(this, imageUrl);

        internal string ToFullUrl(string path)
        {
            if (string.IsNullOrEmpty(secret)) return $"{serverUrl}/unsafe/{path}";
            using var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(secret));
            var hash = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(path))).Replace('+', '-').Replace('/', '_');
            return $"{serverUrl}/{hash}/{path}";
        }
    }

    public class ImagorImageSetup
    {
        private readonly ImagorBuilder builder;
        private readonly string imageUrl;
        private int width;
        private int height;
        private bool fitIn;
        private ImagorBuilder.ImageHorizontalAlign horizontalAlign = ImagorBuilder.ImageHorizontalAlign.Alignment50;
        private ImagorBuilder.ImageVerticalAlign verticalAlign = ImagorBuilder.ImageVerticalAlign.Alignment50;
        private int blur;

        internal ImagorImageSetup(ImagorBuilder builder, string imageUrl)
        {
            this.builder = builder;
            this.imageUrl = imageUrl ?? throw new ArgumentNullException(nameof(imageUrl));
        }

        public ImagorImageSetup Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            return this;
        }

        public ImagorImageSetup FitIn(bool fitIn = true)
        {
            this.fitIn = fitIn;
            return this;
        }

        public ImagorImageSetup HorizontalAlign(ImagorBuilder.ImageHorizontalAlign align)
        {
            horizontalAlign = align;
            return this;
        }

        public ImagorImageSetup VerticalAlign(ImagorBuilder.ImageVerticalAlign align)
        {
            verticalAlign = align;
            return this;
        }

        public ImagorImageSetup Blur(int radius)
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
            if (horizontalAlign == ImagorBuilder.ImageHorizontalAlign.Alignment0) parts.Add("left");
            else if (horizontalAlign == ImagorBuilder.ImageHorizontalAlign.Alignment100) parts.Add("right");
            if (verticalAlign == ImagorBuilder.ImageVerticalAlign.Alignment0) parts.Add("top");
            else if (verticalAlign == ImagorBuilder.ImageVerticalAlign.Alignment100) parts.Add("bottom");
            if (blur > 0) parts.Add($"filters:blur({blur})");
            parts.Add(Uri.EscapeDataString(imageUrl));
            return builder.ToFullUrl(string.Join("/", parts));
        }
    }
}
