using Sydenor.Backend.Settings;
using Sydenor.Imagor;

namespace Sydenor.Backend.Sys.Images
{
    /// <summary>
    /// URLs of resized images from the image service named by the ImagesServiceUrl setting, signed
    /// with ImagesServiceSecretKey.
    /// </summary>
    public static class ImagesUrlBuilder
    {
        public static ImagorImageSetup BuildImage(string imageUrl) =>
            new ImagorBuilder(AppConfig.ImagesServiceUrl, AppConfig.ImagesServiceSecretKey).BuildImage(imageUrl);
    }
}
