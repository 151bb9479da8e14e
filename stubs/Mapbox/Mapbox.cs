// Stand-in for the Mapbox Maps SDK for Unity: tile ids, Web Mercator conversions and the tile cache hook do their work; the map holds its settings and tiles and draws nothing (no tiles are downloaded).
using System;
using System.Collections.Generic;
using Mapbox.Map;
using Mapbox.Platform.Cache;
using Mapbox.Unity.Map.TileProviders;
using Mapbox.Unity.MeshGeneration.Data;
using Mapbox.Unity.MeshGeneration.Enums;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;

namespace Mapbox.Utils
{
    public struct Vector2d : IEquatable<Vector2d>
    {
        public double x;
        public double y;

        public Vector2d(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.x + b.x, a.y + b.y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.x - b.x, a.y - b.y);
        public static Vector2d operator *(Vector2d a, double d) => new Vector2d(a.x * d, a.y * d);
        public bool Equals(Vector2d other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is Vector2d other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"{x}, {y}";
    }
}

namespace Mapbox.Map
{
    public readonly struct CanonicalTileId : IEquatable<CanonicalTileId>
    {
        public readonly int Z, X, Y;

        public CanonicalTileId(int z, int x, int y)
        {
            Z = z;
            X = x;
            Y = y;
        }

        public bool Equals(CanonicalTileId other) => Z == other.Z && X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is CanonicalTileId other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Z, X, Y);
        public override string ToString() => $"{Z}/{X}/{Y}";
    }

    // A tile id whose x may lie outside 0..2^z-1 (the map wrapped around the antimeridian).
    public readonly struct UnwrappedTileId : IEquatable<UnwrappedTileId>
    {
        public readonly int Z, X, Y;

        public UnwrappedTileId(int z, int x, int y)
        {
            Z = z;
            X = x;
            Y = y;
        }

        public CanonicalTileId Canonical
        {
            get
            {
                var n = 1 << Z;
                return new CanonicalTileId(Z, ((X % n) + n) % n, Y);
            }
        }

        public bool Equals(UnwrappedTileId other) => Z == other.Z && X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is UnwrappedTileId other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Z, X, Y);
        public override string ToString() => $"{Z}/{X}/{Y}";
    }
}

namespace Mapbox.Platform.Cache
{
    public class CacheItem
    {
        public byte[] Data;
    }

    public interface ICache
    {
        uint MaxCacheSize { get; }
        void Add(string mapId, CanonicalTileId tileId, CacheItem item, bool replaceIfExists);
        CacheItem Get(string mapId, CanonicalTileId tileId);
        void Clear();
        void Clear(string mapId);
        void ReInit();
    }

    // The tile source: caches are asked in order; there is no network source here.
    public class CachingWebFileSource
    {
        private readonly List<ICache> caches = new List<ICache>();

        public void AddCache(ICache cache)
        {
            if (cache != null && !caches.Contains(cache)) caches.Add(cache);
        }

        public void RemoveCache(ICache cache) => caches.Remove(cache);

        public CacheItem Get(string mapId, CanonicalTileId tileId)
        {
            foreach (var cache in caches)
                if (cache.Get(mapId, tileId) is { } item) return item;
            return null;
        }
    }
}

namespace Mapbox.Unity
{
    public class MapboxAccess
    {
        private static MapboxAccess instance;

        public static string ConfigurationJSON { get; set; }

        public static MapboxAccess Instance => instance ??= new MapboxAccess();

        public CachingWebFileSource FileSource { get; } = new CachingWebFileSource();
    }
}

namespace Mapbox.Unity.Utilities
{
    // Spherical (Web) Mercator conversions.
    public static class Conversions
    {
        private const double EarthRadius = 6378137;
        private const double OriginShift = Math.PI * EarthRadius;

        public static Vector2d LatLonToMeters(double lat, double lon) =>
            new Vector2d(lon * OriginShift / 180, Math.Log(Math.Tan((90 + lat) * Math.PI / 360)) / (Math.PI / 180) * OriginShift / 180);

        public static Vector2d LatLonToMeters(Vector2d latLon) => LatLonToMeters(latLon.x, latLon.y);

        public static Vector2d GeoToWorldPosition(Vector2d latLon, Vector2d refPoint, float scale = 1) =>
            (LatLonToMeters(latLon) - refPoint) * scale;

        public static UnwrappedTileId LatitudeLongitudeToTileId(double latitude, double longitude, int zoom)
        {
            var n = Math.Pow(2, zoom);
            var lat = latitude * Math.PI / 180;
            var x = (int)Math.Floor((longitude + 180) / 360 * n);
            var y = (int)Math.Floor((1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * n);
            return new UnwrappedTileId(zoom, x, y);
        }

        public static double TileSizeInMeters(int zoom) => 2 * OriginShift / Math.Pow(2, zoom);
    }

    public static class VectorExtensions
    {
        public static Vector3 ToVector3xz(this Vector2d v) => new Vector3((float)v.x, 0, (float)v.y);
    }
}

namespace Mapbox.Unity.MeshGeneration.Enums
{
    public enum TilePropertyState
    {
        None,
        Loading,
        Loaded,
        Error,
        Cancelled,
        Unregistered
    }
}

namespace Mapbox.Unity.MeshGeneration.Data
{
    public class UnityTile : MonoBehaviour
    {
        public UnwrappedTileId UnwrappedTileId { get; internal set; }
        public TilePropertyState RasterDataState { get; internal set; }
        public TilePropertyState HeightDataState { get; internal set; }
        public byte[] RasterData { get; internal set; }
    }
}

namespace Mapbox.Unity.Map
{
    public enum MapExtentType
    {
        CameraBounds,
        RangeAroundCenter,
        RangeAroundTransform,
        Custom
    }

    public enum MapPlacementType
    {
        AtTileCenter,
        AtLocationCenter
    }

    public enum ElevationLayerType
    {
        FlatTerrain,
        TerrainWithElevation,
        LowPolygonTerrain,
        GlobeTerrain
    }

    public interface ITileProviderOptions
    {
    }

    public abstract class ExtentOptions : ITileProviderOptions
    {
        public abstract void SetOptions(ExtentOptions extentOptions);
    }

    public interface IMap
    {
        int AbsoluteZoom { get; }
        Vector2d CenterLatitudeLongitude { get; }
    }

    public class ImageryLayer
    {
        public string LayerSource { get; private set; }
        public bool Retina { get; private set; }
        public bool Compression { get; private set; }
        public bool MipMap { get; private set; }

        public void SetLayerSource(string source) => LayerSource = source;
        public void UseRetina(bool useRetina) => Retina = useRetina;
        public void UseCompression(bool useCompression) => Compression = useCompression;
        public void UseMipMap(bool useMipMap) => MipMap = useMipMap;
    }

    public class TerrainLayer
    {
        public string LayerSource { get; private set; }
        public bool Collider { get; private set; }
        public ElevationLayerType ElevationType { get; private set; }

        public void SetLayerSource(string source) => LayerSource = source;
        public void EnableCollider(bool enable) => Collider = enable;
        public void SetElevationType(ElevationLayerType type) => ElevationType = type;
    }

    public class MapVisualizer
    {
        public Dictionary<UnwrappedTileId, UnityTile> ActiveTiles { get; } = new Dictionary<UnwrappedTileId, UnityTile>();
    }

    // Keeps one tile object for each tile of the provider's extent. Tile data comes only from the
    // registered caches (imagery, under the image layer source); with no download and no height data, heights read 0.
    public class AbstractMap : MonoBehaviour, IMap
    {
        private const float UnityTileSize = 100;

        public bool InitializeOnStart { get; set; } = true;
        public Material TileMaterial { get; private set; }
        public int AbsoluteZoom { get; private set; }
        public Vector2d CenterLatitudeLongitude { get; private set; }
        public Vector2d CenterMercator { get; private set; }
        public float WorldRelativeScale { get; private set; } = 1;
        public MapExtentType ExtentType { get; private set; }
        public MapPlacementType PlacementType { get; private set; }
        public bool SnapToZero { get; private set; }
        public ImageryLayer ImageLayer { get; } = new ImageryLayer();
        public TerrainLayer Terrain { get; } = new TerrainLayer();
        public MapVisualizer MapVisualizer { get; } = new MapVisualizer();
        public AbstractTileProvider TileProvider { get; set; }

        public void SetTileMaterial(Material material) => TileMaterial = material;
        public void SetZoom(int zoom) => AbsoluteZoom = zoom;
        public void SetExtent(MapExtentType type) => ExtentType = type;
        public void SetPlacementType(MapPlacementType type) => PlacementType = type;
        public void SnapMapToZero(bool snap) => SnapToZero = snap;

        public void Initialize(Vector2d latLon, int zoom)
        {
            AbsoluteZoom = zoom;
            CenterLatitudeLongitude = latLon;
            CenterMercator = Conversions.LatLonToMeters(latLon);
            WorldRelativeScale = (float)(UnityTileSize / Conversions.TileSizeInMeters(zoom));
            if (TileProvider == null) return;
            TileProvider.ExtentChanged -= OnExtentChanged;
            TileProvider.ExtentChanged += OnExtentChanged;
            TileProvider.Initialize(this);
        }

        /// <summary>
        /// The Mapbox SDK reads the height from loaded terrain data, whereas this stub always
        /// returns 0, so heights in both meters and Unity units are flat.
        /// </summary>
        public float QueryElevationInMetersAt(Vector2d latLon) => 0;

        public float QueryElevationInUnityUnitsAt(Vector2d latLon) => QueryElevationInMetersAt(latLon) * WorldRelativeScale;

        private void OnExtentChanged(object sender, ExtentArgs args)
        {
            foreach (var id in new List<UnwrappedTileId>(MapVisualizer.ActiveTiles.Keys))
                if (!args.activeTiles.Contains(id) && TileProvider.Cleanup(id))
                {
                    Destroy(MapVisualizer.ActiveTiles[id].gameObject);
                    MapVisualizer.ActiveTiles.Remove(id);
                }

            foreach (var id in args.activeTiles)
            {
                if (MapVisualizer.ActiveTiles.ContainsKey(id)) continue;
                var tileObject = new GameObject(id.ToString());
                tileObject.transform.SetParent(transform, false);
                var tile = tileObject.AddComponent<UnityTile>();
                tile.UnwrappedTileId = id;
                // The SDK requests imagery over the network when no cache holds the tile; here a
                // cache miss leaves RasterData null and RasterDataState at Error.
                var item = MapboxAccess.Instance.FileSource.Get(ImageLayer.LayerSource, id.Canonical);
                tile.RasterData = item?.Data;
                tile.RasterDataState = item != null ? TilePropertyState.Loaded : TilePropertyState.Error;
                // No terrain data is ever fetched in this stub, so HeightDataState is set to Error
                // for every tile, unlike the SDK, which loads elevation tiles for terrain layers.
                tile.HeightDataState = TilePropertyState.Error;
                MapVisualizer.ActiveTiles[id] = tile;
            }
        }
    }

    public class ExtentArgs : EventArgs
    {
        public HashSet<UnwrappedTileId> activeTiles = new HashSet<UnwrappedTileId>();
    }
}

namespace Mapbox.Unity.Map.TileProviders
{
    public abstract class AbstractTileProvider : MonoBehaviour
    {
        protected IMap _map;
        protected ExtentArgs _currentExtent = new ExtentArgs();

        public event EventHandler<ExtentArgs> ExtentChanged;

        public ITileProviderOptions Options { get; protected set; }

        public void Initialize(IMap map)
        {
            _map = map;
            OnInitialized();
            UpdateTileExtent();
        }

        public virtual void SetOptions(ITileProviderOptions options) => Options = options;

        public abstract void OnInitialized();

        public abstract void UpdateTileExtent();

        public abstract bool Cleanup(UnwrappedTileId tile);

        protected virtual void OnExtentChanged() => ExtentChanged?.Invoke(this, _currentExtent);
    }
}
