/*
 * Sets up a Mapbox AbstractMap around a trajectory and answers position and elevation queries
 * against it. Create assembles the GameObject, and Initialize must then run once to pick a zoom,
 * collect the tiles covering the trajectory, register a file cache and start the map at the first
 * trajectory point. Update polls those tiles each frame until their raster and height data settle,
 * and it keeps NeedsUpdateTrajectory set until every tile has elevation. MapCamera, MapObject and
 * MapTrajectoryMesh turn trajectory distances or indices into world positions through
 * GetWorldPosition and ground them with GetMapYForPoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.AR;
using PeldaRia.GeoMaths;
using PeldaRia.Trajectories;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using Mapbox.Map;
using Mapbox.Unity;
using Mapbox.Unity.Map;
using Mapbox.Unity.MeshGeneration.Enums;
using Mapbox.Unity.Utilities;
using Mapbox.Utils;
using UnityEngine;
using AbstractTileProvider = Mapbox.Unity.Map.TileProviders.AbstractTileProvider;
using Material = UnityEngine.Material;
using Math = System.Math;

namespace PeldaRia.Map
{
    /// <summary>
    /// MapControl manages Mapbox for trajectory mapping.
    /// For more details about Mapbox please see https://www.mapbox.com/studio/ and http://www.mapbox.com/unity-sdk/
    /// Map class is based on https://unity3d-reality-implementer.readme.io/
    /// </summary>
    public class MapControl : MonoBehaviourWithLog, IElevationProvider
    {
        private const int EarthRadius = 6378137;    // Radius of the map sphere (Earth) in meters
        /// <summary>
        /// Pi times the sphere radius; WorldToGeoPosition scales projected meters by 180 /
        /// OriginShift, so a coordinate equal to OriginShift becomes 180 degrees.
        /// </summary>
        private const double OriginShift = 2 * Math.PI * EarthRadius / 2;

        public const int ZoomDetail = 17;           // Map is set to most detailed zoom to limit network flickering
        public const byte MapLayer = 8;
        public const int ZoomAuto = -1;

        public const string ImageLayerSourceOutdoors = "mapbox://styles/mapbox/outdoors-v10";
        public const string ImageLayerSourceSatelite = "mapbox://styles/mapbox/satellite-streets-v10";
        public const string TerrainLayerSource = "mapbox.terrain-rgb";

        private TrajectoryTileProvider tileProvider;

        private AbstractMap abstractMap;
        /// <summary>
        /// Tiles covering the trajectory at ZoomLevel, recomputed when the trajectory changes;
        /// Update and HasElevationData read this set, and it is null before Initialize.
        /// </summary>
        private HashSet<UnwrappedTileId> trajectoryTileIds;

        private const float TrajectoryOffset = 0.5f;

        public MapboxLocalStorage Cache { get; private set; }
        
        public int TileCount => trajectoryTileIds?.Count ?? 0;

        public bool Initialized { get; private set; }
        public bool TilesLoaded { get; private set; }
        public bool ElevationError { get; private set; }
        public ITrajectory Trajectory { get; private set; }
        public bool NeedsUpdateTrajectory { get; private set; }
        public MapMode Mode { get; private set; }
        public int ZoomLevel { get; private set; }
        
        public float GetZoomCoeficient()
        {
            // Grows as the zoom level drops below ZoomDetail and never goes under 1: ZoomLevel 17
            // gives (18 - 17) / 2 = 0.5, which is clamped to 1, while ZoomLevel 13 gives 2.5.
            var mapSize = Math.Max(1.0f, (ZoomDetail + 1.0f - ZoomLevel) / 2);

            return mapSize;
        }
        
        public int Dilation
        {
            get => ((TrajectoryTileProviderOptions)tileProvider.Options).dilation;
            set
            {
                // Builds fresh options that carry only trajectory, mode and the new dilation, then
                // has the provider recompute its tile extent.
                var tileOptions = new TrajectoryTileProviderOptions()
                {
                    trajectory = Trajectory,
                    mode = Mode,
                    dilation = value
                };
                
                tileProvider.SetOptions(tileOptions);
                tileProvider.UpdateTileExtent();
            }
        }

        public void ChangeTrajectory(ITrajectory trajectory)
        {
            Trajectory = trajectory;
            // Dilation is read from the old options here, before SetOptions replaces them, so the
            // current dilation carries over.
            var tileOptions = new TrajectoryTileProviderOptions()
            {
                trajectory = Trajectory,
                mode = Mode,
                dilation = Dilation,
            };
            tileProvider.SetOptions(tileOptions);
            
            tileProvider.UpdateTileExtent();
            // Tile ids are rebuilt at the existing ZoomLevel; resetting TilesLoaded and
            // NeedsUpdateTrajectory makes Update poll the new tiles and wait for their elevation
            // again.
            trajectoryTileIds = Mode == MapMode.Line
                ? TrajectoryTileProvider.GetLineTileIds(Trajectory, ZoomLevel, Dilation)
                : TrajectoryTileProvider.GetBoundingBoxTileIds(Trajectory, ZoomLevel, Dilation);
            TilesLoaded = false;
            NeedsUpdateTrajectory = true;
        }


        /// <summary>
        /// Create new Map Object and initialize it
        /// </summary>
        public static MapControl Create()
        {
            // All three components live on this one GameObject, which lets Initialize find them
            // with GetComponent.
            var mapObject = new GameObject("Map") { layer = MapLayer };
            
            var abstractMap = mapObject.AddComponent<AbstractMap>();
            
            // With start-time initialization turned off, the map stays idle until Initialize calls
            // abstractMap.Initialize with the trajectory start.
            abstractMap.InitializeOnStart = false;
            abstractMap.SetTileMaterial(new Material(Shader.Find("Unlit/Texture")));
            
            mapObject.AddComponent<TrajectoryTileProvider>();
            
            return mapObject.AddComponent<MapControl>();
        }

        /// <summary>
        /// Initialize the map
        /// </summary>
        public void Initialize(TrajectoryTileProviderOptions options, int zoom = ZoomAuto)
        {
            if (Initialized)
            {
                return;
            }
            
            Trajectory = options.trajectory;
            Mode = options.mode;
            
            if (zoom == ZoomAuto)
            {
                zoom = GetZoom(Trajectory, Mode);
            }
            ZoomLevel = zoom;

            // An empty style falls back to satellite imagery, and this default is written into the
            // caller's options object.
            if (string.IsNullOrEmpty(options.MapStyle))
            {
                options.MapStyle = ImageLayerSourceSatelite;
            }
            
            // Line mode collects only tiles along the path and every other mode the bounding box;
            // both use the dilation option.
            switch (Mode)
            {
                case MapMode.Line:
                    trajectoryTileIds = TrajectoryTileProvider.GetLineTileIds(Trajectory, zoom, options.dilation);
                    break;
                default:
                    trajectoryTileIds = TrajectoryTileProvider.GetBoundingBoxTileIds(Trajectory, zoom, options.dilation);
                    break;
            }

            Cache = new MapboxLocalStorage(options.CachePath, options.CacheId);

            // The cache is registered with the shared Mapbox file source and removed again in
            // OnDestroy.
            MapboxAccess.Instance.FileSource.AddCache(Cache);

            tileProvider = GetComponent<TrajectoryTileProvider>();
            
            abstractMap = GetComponent<AbstractMap>();
                     
            abstractMap.SetZoom(zoom);
            abstractMap.TileProvider = tileProvider;
            abstractMap.SetExtent(MapExtentType.Custom);
            abstractMap.SetPlacementType(MapPlacementType.AtLocationCenter);
            abstractMap.SnapMapToZero(false);

            tileProvider.SetOptions(options);
            
            // Image layer
            abstractMap.ImageLayer.SetLayerSource(options.MapStyle); 
            abstractMap.ImageLayer.UseRetina(false);
            abstractMap.ImageLayer.UseCompression(false);
            abstractMap.ImageLayer.UseMipMap(true);

            // Terrain layer
            abstractMap.Terrain.EnableCollider(options.Colliders);
            abstractMap.Terrain.SetLayerSource(TerrainLayerSource);
            abstractMap.Terrain.SetElevationType(ElevationLayerType.TerrainWithElevation);
        
            // The map is centered on the first trajectory point, so the trajectory must have at
            // least one point.
            var start = Trajectory[0];
            
            abstractMap.Initialize(start.latLon, zoom);

            NeedsUpdateTrajectory = true;

            Initialized = true;
        }

        private void OnDestroy()
        {
            MapboxAccess.Instance.FileSource.RemoveCache(Cache);
        }

        private void Update()
        {
            if (!Initialized)
            {
                return;
            }

            // Polls until every trajectory tile has settled; the scan stops once TilesLoaded turns
            // true, and a TileCount of 0 skips it. Each tile seen is also moved onto MapLayer.
            if (!TilesLoaded && TileCount > 0)
            {
                var tilesLoaded = true;
                var elevationError = false;
                foreach (var tileId in trajectoryTileIds)
                {
                    var tile = abstractMap.MapVisualizer.ActiveTiles[tileId];
                    tile.gameObject.layer = MapLayer;
                    // A tile counts as settled when both its raster and height data are Loaded or
                    // Error; e.g. one tile with height Error and the rest Loaded gives TilesLoaded
                    // true and ElevationError true.
                    tilesLoaded = 
                        tilesLoaded && 
                        (tile.RasterDataState == TilePropertyState.Loaded || tile.RasterDataState == TilePropertyState.Error) && 
                        (tile.HeightDataState == TilePropertyState.Loaded || tile.HeightDataState == TilePropertyState.Error);
                    
                    elevationError = elevationError || tile.HeightDataState == TilePropertyState.Error;
                }

                TilesLoaded = tilesLoaded;
                // ElevationError is published only once all tiles have settled, so a partial scan
                // cannot report it.
                if (TilesLoaded)
                {
                    ElevationError = elevationError;
                }
            }

            if (NeedsUpdateTrajectory)
            {
                UpdateTrajectory();
            }
        }
        
        public void UpdateTrajectory()
        {
            // The flag stays set, and Update retries every frame, until every tile has loaded
            // elevation.
            if (!HasElevationData)
            {
                return;
            }
            
            NeedsUpdateTrajectory = false;
        }
        
        public bool HasElevationData
        {
            get
            {
                // False while any trajectory tile is not yet active or has a height state other
                // than Loaded, including Error.
                foreach (var trajectoryTileId in trajectoryTileIds)
                {
                    if (!abstractMap.MapVisualizer.ActiveTiles.TryGetValue(trajectoryTileId, out var tile))
                    {
                        return false;
                    }
                    
                    if (tile.HeightDataState != TilePropertyState.Loaded)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
        
        /// <summary>
        /// Inverse spherical Mercator: world units are divided by scale and offset by the reference
        /// point to give projected meters, which are then turned into degrees; the result order is
        /// (lat, lng).
        /// </summary>
        private static Vector2d WorldToGeoPosition(Vector2d worldPos, Vector2d refPoint, float scale = 1)
        {
            var lng = (worldPos.x / scale + refPoint.x);                
            var lat = (worldPos.y / scale + refPoint.y);
    
            lng =  lng * 180 / OriginShift;
            lat =  lat * 180 / OriginShift;
            
            // Latitude is 2 * atan(e^(y * pi / OriginShift)) in degrees minus 90; projected y = 0
            // gives atan(1) = pi / 4, times 360 / pi is 90, minus 90 is latitude 0.
            lat = lat * Math.PI / 180;
            lat = Math.Pow(Math.E, lat);
            lat = Math.Atan(lat) / Math.PI * 360.0d;
            lat -= 90;
    
            return new Vector2d(lat, lng);
        }
        
        public Vector2d GetLatLonFromWorld(Vector3 pos)
        {
            return WorldToGeoPosition(new Vector2d(pos.x, pos.z), abstractMap.CenterMercator, abstractMap.WorldRelativeScale);
        }

        public Vector3 GetWorldPositionAt(int index)
        {
            var latLon = Trajectory.GetLatLonAt(index);
            return GetWorldPosition(latLon);
        }
        
        public Vector3 GetWorldPosition(float distance)
        {
            var latLon = Trajectory.GetLatLon(distance);
            return GetWorldPosition(latLon);
        }

        public Vector3 GetWorldPosition(Vector2d latLon)
        {
            var result = 
                Conversions.GeoToWorldPosition(latLon, abstractMap.CenterMercator, abstractMap.WorldRelativeScale)
                .ToVector3xz();
            
            result.y = abstractMap.QueryElevationInUnityUnitsAt(latLon);
            return result;
        }

        public float GetMapYForPoint(Vector3 pnt)
        {
            // The ray starts 10000 units above the point and points down, so it finds the surface
            // under the point even when the point lies below that surface.
            var ray = new Ray(pnt + Vector3.up * 10000, Vector3.down * 100000);

            // Layers in the AR camera's culling mask are skipped; MapCamera hides the same mask.
            if (Physics.Raycast(ray, out var hit, float.MaxValue, ~ARCamera.CullingMask))
            {
                return hit.point.y;
            }
            else
            {
                return float.MinValue;
            }
        }

        public static int GetZoom(ITrajectory trajectory, MapMode mode)
        {
            switch (mode)
            {
                case MapMode.Line:
                    return ZoomDetail;
                
                case MapMode.BoundingBox:
                    // Zoom rises from 0, and the first level whose bounding box spans too many
                    // tiles on one axis ends the search: going over the limit steps back one
                    // level, and reaching the lower bound keeps the current level.
                    for (var zoom = 0; zoom <= ZoomDetail; zoom++)
                    {
                        var size = TrajectoryTileProvider.GetBoundingBoxTileSize(trajectory, zoom);
                        // On iOS and tvOS the limit is 4 tiles per axis, so every Apple case that
                        // stops the search stops here; elsewhere more than 6 steps back and 5 or 6
                        // keeps the level.
                        if (Platform.IsTvOs || Platform.IsIos)
                        {
                            // Safe zoom for Apple TV and iPhone SDX
                            if (size.x > 4 || size.y > 4)
                            {
                                return zoom - 1;
                            }
                            else if (size.x >= 4 || size.y >= 4)
                            {
                                return zoom;
                            }
                        }
                        
                        // Safe zoom for android TVs
                        if (size.x > 6 || size.y > 6)
                        {
                            // E.g. off Apple platforms, sizes (3, 3) at zoom 14 and then (7, 5) at
                            // zoom 15 return 14, while (5, 4) at zoom 15 returns 15.
                            return zoom - 1;
                        }
                        else if (size.x >= 5 || size.y >= 5)
                        {
                            return zoom;
                        }
                    }
                
                    return ZoomDetail;
                
                default:
                    return ZoomDetail;
            }
        }
        
        public double GetElevation(double lat, double lon)
        {
            // Elevation in meters for IElevationProvider; the query vector takes latitude first.
            return abstractMap.QueryElevationInMetersAt(new Vector2d(lat, lon));
        }
    }
}
