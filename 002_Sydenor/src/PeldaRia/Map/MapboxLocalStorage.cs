/*
 * File-system cache for Mapbox tiles: each tile's bytes are stored in one file at CachePath/<map
 * id file name>/<tile id>, and Contains, Get and Add check for that file directly.
 */
using System.IO;
using Mapbox.Map;
using Mapbox.Platform.Cache;

namespace PeldaRia.Map
{
	public class MapboxLocalStorage : ICache
	{
		public uint MaxCacheSize { get; private set; }
		public string CachePath { get; private set; }

		public MapboxLocalStorage(string cachePath, int routeId, uint maxTileCount = 0)
		{
			CachePath = cachePath;
			// A tile count of 0 is stored as uint.MaxValue.
			MaxCacheSize = maxTileCount != 0 ? maxTileCount : uint.MaxValue;
		}

		public void Add(string mapId, CanonicalTileId tileId, CacheItem item, bool replaceIfExists)
		{
			// An existing tile is kept unless replaceIfExists is set; the map directory is created
			// on the first write.
			if (Contains(mapId, tileId) && !replaceIfExists)
			{
				return;
			}
			
			var tilePath = GetTilePath(mapId, tileId);
			Directory.CreateDirectory(Path.GetDirectoryName(tilePath));
			File.WriteAllBytes(tilePath, item.Data);
		}

		public void Clear()
		{
			Directory.Delete(CachePath, true);
		}
		
		public void Clear(string mapId)
		{
			Directory.Delete(GetMapPath(mapId), true);
		}

		public CacheItem Get(string mapId, CanonicalTileId tileId)
		{
			var tilePath = GetTilePath(mapId, tileId);
			if (!Contains(mapId, tileId))
			{
				return null;
			}
			
			var cacheData = File.ReadAllBytes(tilePath);
			return new CacheItem() { Data = cacheData };
		}

		public void ReInit()
		{

		}

		public bool Contains(string mapId, CanonicalTileId tileId)
		{
			var tilePath = GetTilePath(mapId, tileId);
			return File.Exists(tilePath);
		}

		private string GetMapPath(string mapId)
		{
			// Path.GetFileName keeps only the last path segment of the map id, e.g. "a/b/c"
			// becomes "c".
			return $"{CachePath}/{Path.GetFileName(mapId)}";
		}

		private string GetTilePath(string mapId, CanonicalTileId tileId)
		{
			return $"{GetMapPath(mapId)}/{tileId}";
		}
	}
}
