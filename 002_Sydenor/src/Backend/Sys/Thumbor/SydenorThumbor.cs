using NetCoreThumbor;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Sys.Thumbor
{
    /// <summary>
    /// URLs of resized images from the thumbor-compatible image service named by the
    /// ImagesServiceUrl setting, signed with ImagesServiceSecretKey.
    /// </summary>
    public static class SydenorThumbor
    {
        public static ThumborImage BuildImage(string imageUrl) =>
            new NetCoreThumbor.Thumbor(AppConfig.ImagesServiceUrl, AppConfig.ImagesServiceSecretKey).BuildImage(imageUrl);
    }
}
