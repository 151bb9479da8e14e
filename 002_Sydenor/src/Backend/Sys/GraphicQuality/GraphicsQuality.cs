/*
 * Levels 0 to 4 rise in quality, but Auto is 5, so a test such as level >= High (3) also matches
 * Auto.
 */
namespace Sydenor.Backend.Sys.GraphicQuality
{
    public static class GraphicsQuality
    {
        public const int VeryLow = 0;
        public const int Low = 1;
        public const int Normal = 2;
        public const int High = 3;
        public const int VeryHigh = 4;
        public const int Auto = 5;
    }
}
