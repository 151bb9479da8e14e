/*
 * Treats every video player type as compatible except SydenorVideoPlayer and SXPlayer.
 */
namespace Sydenor.UI.Sys.Video
{
    public static class VideoPlayerExtension
    {
        public static bool IsCompatibleType(this VideoPlayerType thiz)
        {
            return thiz != VideoPlayerType.SydenorVideoPlayer && thiz != VideoPlayerType.SXPlayer;
        }
    }
}
