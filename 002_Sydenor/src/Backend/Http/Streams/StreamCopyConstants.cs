/*
 * Stream copy tuning values: buffers of 4 KiB, 64 KiB and 256 KiB, progress intervals of 16 KiB
 * and 1 MiB, 16 queued buffers and a floor of 200,000 bytes per second.
 */
namespace Sydenor.Backend.Http.Streams
{
    public static class StreamCopyConstants
    {
        public const int BaseBufferSize = 4096;

        public const int MidSizeBuffer = 65536;

        public const int BigSizeBuffer = 262144;

        public const int DefaultUpdateInterval = 16384;

        public const int LargerStreamUpdateInterval = 1048576;

        public const int BuffersCountInQueue = 16;

        public const long MinAcceptedDownloadingSpeedBytePerSecond = 200000L;
    }
}
