/*
 * Describes one video file of a route by URL, quality, size and optical-flow flag, and lists the
 * quality levels offered for streaming.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Route.Detail
{
    public class RouteVideoSetData
    {
        public const int MobileQuality = 540;
        public const int DesktopQuality = 720;
        public const int HdQuality = 1080;
        public const int QhdQuality = 1440;
        private static readonly int[] DefaultQualities = {MobileQuality, DesktopQuality, HdQuality};
        private static readonly int[] AllQualities = {MobileQuality, DesktopQuality, HdQuality, QhdQuality};

        [JsonPropertyName("url")]
        public string Url { get; set; }
        
        [JsonPropertyName("quality")]
        public int Quality { get; set; }
        
        [JsonPropertyName("sizeBytes")]
        public long SizeBytes { get; set; }
        
        [JsonPropertyName("isOpticalFlow")]
        public bool IsOpticalFlow { get; set; }

        /// <summary>
        /// Returns {540, 720, 1080} without QHD and adds 1440 with it. Both arrays are shared
        /// static instances, so callers must not modify them.
        /// </summary>
        public static int[] StreamingQualities(bool includeQhd) => includeQhd ? AllQualities : DefaultQualities;
    }
}
