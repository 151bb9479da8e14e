/*
 * Three fixed tile-loading presets and one method that copies a chosen preset onto a
 * Cesium3DTileset. Each preset sets five values, and they step down from Default through Medium to
 * LowEnd by accepting more screen-space error, preloading less, caching less and loading fewer
 * descendants at once.
 */
using CesiumForUnity;

namespace Sydenor.UI.Training.Map
{
    /// <summary>
    /// Tile loading presets for the map tileset, from full detail (Default) to the lightest load
    /// (LowEnd, also used on low memory).
    /// </summary>
    public static class MapTileSetConfigurations
    {
        /// <summary>
        /// MaximumCachedBytes uses long arithmetic: 512L * 1024 * 1024 is 536,870,912 bytes, and
        /// the L suffix keeps larger sizes from overflowing int.
        /// </summary>
        public static readonly MapTileSetConfiguration Default = new MapTileSetConfiguration
        {
            MaximumScreenSpaceError = 16,
            PreloadAncestors = true,
            PreloadSiblings = true,
            MaximumCachedBytes = 512L * 1024 * 1024,
            LoadingDescendantLimit = 20
        };

        public static readonly MapTileSetConfiguration Medium = new MapTileSetConfiguration
        {
            MaximumScreenSpaceError = 24,
            PreloadAncestors = true,
            PreloadSiblings = false,
            MaximumCachedBytes = 256L * 1024 * 1024,
            LoadingDescendantLimit = 10
        };

        public static readonly MapTileSetConfiguration LowEnd = new MapTileSetConfiguration
        {
            MaximumScreenSpaceError = 32,
            PreloadAncestors = false,
            PreloadSiblings = false,
            MaximumCachedBytes = 128L * 1024 * 1024,
            LoadingDescendantLimit = 5
        };

        /// <summary>
        /// Writes all five fields, so applying a preset fully replaces the previous one; a null
        /// tileset throws on the first assignment.
        /// </summary>
        public static void SetTilesetConfiguration(Cesium3DTileset tileset, MapTileSetConfiguration configuration)
        {
            tileset.maximumScreenSpaceError = configuration.MaximumScreenSpaceError;
            tileset.preloadAncestors = configuration.PreloadAncestors;
            tileset.preloadSiblings = configuration.PreloadSiblings;
            tileset.maximumCachedBytes = configuration.MaximumCachedBytes;
            tileset.loadingDescendantLimit = configuration.LoadingDescendantLimit;
        }
    }
}
