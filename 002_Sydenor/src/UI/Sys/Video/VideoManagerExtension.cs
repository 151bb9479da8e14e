/*
 * Guards a video download against low disk space. If the manager reports free space of zero or
 * more but below videoSize, an error toast is shown and false is returned. When the free space
 * exactly equals the size, or the report is -1 or lower, the method returns true.
 */
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Toasts;

namespace Sydenor.UI.Sys.Video {
    public static class VideoManagerExtension {
        public static bool CheckFreeSpaceForVideoDownload(this RouteVideoManager videoManager, long videoSize) {
            long freeSpace = videoManager.GetFreeSpaceForVideoDownload();
            if (freeSpace > -1 && freeSpace < videoSize) {
                new Toast(I18n.Get( "VideoNotEnoughSpaceErrorMessage"), ToastStyle.Error).Show();
                return false;
            }
            
            return true;
        }
    }
}
