/*
 * Describes one route video as stored by RouteVideoDao, with an extension that turns its numeric
 * quality into a display label.
 */
namespace Sydenor.Backend.Route.Video
{
    public class RouteVideoInfo
    {
        public int RouteId { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
        public int Quality { get; set; }
        public bool OpticalFlow { get; set; }
        public string Url { get; set; }
        public string Path { get; set; } // relative to routes/videos dir
        public bool Checked { get; set; }
    }

    public static class RouteVideoInfoExtensions
    {
        /// <summary>
        /// Matches quality against thresholds from the top down, so 1200 gives "FULL HD" and
        /// anything under 480 gives null.
        /// </summary>
        public static string GetVideoQualityString(this RouteVideoInfo video)
        {
            return video.Quality switch
            {
                >= 2160 => "4K",
                >= 1440 => "2K",
                >= 1080 => "FULL HD",
                >= 720 => "HD",
                >= 480 => "SD",
                _ => null
            };
        }
    }
}
