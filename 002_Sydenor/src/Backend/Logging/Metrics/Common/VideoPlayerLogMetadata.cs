/*
 * Immutable value that carries a video player's name, whether it uses hardware acceleration, and
 * its quality number, all fixed when it is constructed.
 */
namespace Sydenor.Backend.Logging.Metrics.Common
{
    public readonly struct VideoPlayerLogMetadata
    {
        public string Name { get; }
        public bool HardwareAccelerated { get; }
        public int VideoQuality { get; }

        public VideoPlayerLogMetadata(string name, bool hardwareAccelerated, int videoQuality)
        {
            Name = name;
            HardwareAccelerated = hardwareAccelerated;
            VideoQuality = videoQuality;
        }
    }
}
