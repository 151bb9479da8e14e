/*
 * Picks the set of Mapbox tiles to keep active for a trajectory. The options object carries the
 * trajectory, a MapMode and a dilation margin. The provider reads these options on initialization,
 * and on each UpdateTileExtent it rebuilds the active tile set at the map's absolute zoom and
 * raises OnExtentChanged. Line mode walks each segment between consecutive points with a
 * Bresenham-style line. BoundingBox mode makes the bounds square and fills them. Cleanup lets a
 * tile go once it leaves the active set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mapbox.Unity.Map;
using Mapbox.Map;
using UnityEngine;
using Mapbox.Unity.Utilities;

using NLog;

using PeldaRia.Trajectories;
using PeldaRia.Logging;

namespace PeldaRia.Map
{
    /// <summary>
    /// Carries the trajectory, mode and dilation that GetTileIds reads. Neither SetOptions overload
    /// copies MapStyle, Colliders or the two cache fields.
    /// </summary>
    [Serializable]
    public class TrajectoryTileProviderOptions : ExtentOptions
    {

        private static ILogger Log = SydenorLogger.GetLogger();

        public ITrajectory trajectory;

        /// <summary>
        /// Only MapMode.Line and MapMode.BoundingBox produce tiles; GetTileIds returns null for any
        /// other mode.
        /// </summary>
        public MapMode mode;

        /// <summary>
        /// Margin in whole tiles, added around the line or on every side of the box. For example,
        /// dilation 1 turns a single tile into a 3x3 block, and 0 adds nothing.
        /// </summary>
        public int dilation = 0;

        public bool Colliders = false;

        public string MapStyle;

        public int CacheId;
        public string CachePath;

        /// <summary>
        /// Copies the trajectory, mode and dilation from an options object of this type. For any
        /// other type it only logs an error and keeps the current values.
        /// </summary>
        public override void SetOptions(ExtentOptions extentOptions)
        {
            var options = extentOptions as TrajectoryTileProviderOptions;
            if(options != null)
            {
                this.trajectory = options.trajectory;
                this.mode = options.mode;
                this.dilation = options.dilation;
            } else
            {
                Log.Error("ExtentOptions type mismatch : Using {OriginType} to set extent of type {Type}", "TrajectoryTileProviderOptions", extentOptions.GetType().Name);
            }
        }

        /// <summary>
        /// Overload that sets the same three fields directly from a concrete Trajectory.
        /// </summary>
        public void SetOptions(Trajectory trajectory, MapMode mode, int dilation)
        {
            this.trajectory = trajectory;
            this.mode = mode;
            this.dilation = dilation;
        }
    }

    /// <summary>
    /// Tile provider whose active extent is computed from the trajectory options instead of the
    /// view.
    /// </summary>
    public class TrajectoryTileProvider : Mapbox.Unity.Map.TileProviders.AbstractTileProvider
    {

        /// <summary>
        /// Typed view of Options. OnInitialized sets it and SetOptions replaces it; SetOptions
        /// leaves it null when the options are of another type.
        /// </summary>
        private TrajectoryTileProviderOptions trajectoryTileProviderOptions;

        /// <summary>
        /// Guards UpdateTileExtent so that no extent is computed before OnInitialized has run.
        /// </summary>
        private bool initialized = false;

        public override void OnInitialized()
        {
            // When Options is null a default object is stored, but UpdateTileExtent still returns
            // early for as long as Options stays null.
            if (Options != null)
            {
                // This is a direct cast, so options of another type throw InvalidCastException
                // here rather than becoming null as they do in SetOptions.
                trajectoryTileProviderOptions = (TrajectoryTileProviderOptions)Options;


            }
            else
            {
                trajectoryTileProviderOptions = new TrajectoryTileProviderOptions();
            }

            initialized = true;

            // Starts with an empty active set, so ContainsTile works before the first update and
            // Cleanup allows every tile to be removed.
            _currentExtent.activeTiles = new HashSet<UnwrappedTileId>();
        }

        public override void UpdateTileExtent()
        {
            if (!initialized || Options == null) return;

            // The whole set is replaced each time, so tiles that are off the new path drop out of
            // the extent.
            _currentExtent.activeTiles = GetTileIds(trajectoryTileProviderOptions, _map.AbsoluteZoom);

            OnExtentChanged();
        }

        /// <summary>
        /// A tile may be cleaned up once it is no longer in the active set.
        /// </summary>
        public override bool Cleanup(UnwrappedTileId tile)
        {
            return !ContainsTile(tile);
        }

        /// <summary>
        /// Keeps the base options and the typed field in step.
        /// </summary>
        public override void SetOptions(Mapbox.Unity.Map.ITileProviderOptions options)
        {
            base.SetOptions(options);
            trajectoryTileProviderOptions = options as TrajectoryTileProviderOptions;
        }

        public bool ContainsTile(UnwrappedTileId tile)
        {
            return _currentExtent.activeTiles.Contains(tile);
        }

        /// <summary>
        /// Returns the span of the bounds in tiles, as the X and Y differences between the tiles
        /// that hold the north-west and south-east corners. Tile Y grows southward, so a box that
        /// fits in one tile gives (0, 0).
        /// </summary>
        public static Vector2Int GetBoundingBoxTileSize(ITrajectory trajectory, int zoom)
        {
            var bounds = trajectory.Bounds;
            var idUpperLeft = Conversions.LatitudeLongitudeToTileId(bounds.North, bounds.West, zoom);
            var idLowerRight = Conversions.LatitudeLongitudeToTileId(bounds.South, bounds.East, zoom);

            return new Vector2Int(idLowerRight.X - idUpperLeft.X, idLowerRight.Y - idUpperLeft.Y);
        }

        public static HashSet<UnwrappedTileId> GetTileIds(TrajectoryTileProviderOptions options, int zoom)
        {
            if (options.mode == MapMode.Line)
            {
                return GetLineTileIds(options.trajectory, zoom, options.dilation);
            }
            else if (options.mode == MapMode.BoundingBox)
            {
                return GetBoundingBoxTileIds(options.trajectory, zoom, options.dilation);
            }

            return null;
        }

        /// <summary>
        /// Fills a rectangle of tiles that covers the trajectory bounds. The rectangle is first
        /// widened on its shorter side to make it square, then grown by the dilation on all four
        /// sides.
        /// </summary>
        public static HashSet<UnwrappedTileId> GetBoundingBoxTileIds(ITrajectory trajectory, int zoom, int dilation = 0)
        {
            var ids = new HashSet<UnwrappedTileId>();
            var idUpperLeft = Conversions.LatitudeLongitudeToTileId(trajectory.Bounds.North, trajectory.Bounds.West, zoom);
            var idLowerRight = Conversions.LatitudeLongitudeToTileId(trajectory.Bounds.South, trajectory.Bounds.East, zoom);

            // Min and max order the corners, whichever way the two corner tile ids fall.
            int left = Math.Min(idUpperLeft.X, idLowerRight.X);
            int top = Math.Min(idUpperLeft.Y, idLowerRight.Y);
            int right = Math.Max(idUpperLeft.X, idLowerRight.X);
            int bottom = Math.Max(idUpperLeft.Y, idLowerRight.Y);

            int xWidth = right - left;
            int yWidth = bottom - top;

            // Worked example: an x span of 2 and a y span of 5 give an offset of 3. The x side
            // grows by 1 on the left and by 2 on the right, so both spans become 5 and the grid is
            // 6 by 6 tiles.
            var offset = Math.Abs(xWidth - yWidth);

            if (offset > 0)
            {
                if (xWidth < yWidth)
                {
                    left -= (offset / 2);
                    // Adding the offset minus its half on the far side keeps the total growth
                    // equal to the offset even when the offset is odd.
                    right += offset - (offset / 2);
                }
                else
                {
                    top -= (offset / 2);
                    bottom += offset - (offset / 2);
                }
            }
            
            // Dilation widens every side; for example, with dilation 1 a 6x6 grid becomes 8x8.
            left -= dilation;
            right += dilation;
            top -= dilation;
            bottom += dilation;

            // Both bounds are inclusive, so a span of 0 still yields one column or row.
            for (int x = left; x <= right; x++)
            {
                for (int y = top; y <= bottom; y++)
                {
                    ids.Add(new UnwrappedTileId(zoom, x, y));
                }
            }


            return ids;
        }

        /// <summary>
        /// Collects tiles along the path. For each segment between consecutive points it adds a
        /// square of radius dilation around both end tiles and a band of the same half-width along
        /// the line between them. A trajectory with one point yields an empty set, since tiles are
        /// only added inside the segment loop.
        /// </summary>
        public static HashSet<UnwrappedTileId> GetLineTileIds(ITrajectory trajectory, int zoom, int dilation = 0)
        {
            var ids = new HashSet<UnwrappedTileId>();

            // The first point seeds tileId0, and each loop step then moves it to the end of the
            // segment.
            var latLon = trajectory[0];
            var tileId0 = Conversions.LatitudeLongitudeToTileId(latLon.lat, latLon.lon, zoom);

            for (int i = 1; i < trajectory.PointCount; i += 1)
            {
                latLon = trajectory[i];

                var tileId1 = Conversions.LatitudeLongitudeToTileId(latLon.lat, latLon.lon, zoom);

                // With dilation 0 these squares are just the end tiles, which the line already
                // holds. With a larger dilation they fill out the ends that the one-axis band
                // leaves open.
                foreach (var point in GetPointsAround(tileId0.X, tileId0.Y, dilation))
                {
                    ids.Add(new UnwrappedTileId(zoom, point.x, point.y));
                }

                foreach (var point in GetPointsOnLine(tileId0.X, tileId0.Y, tileId1.X, tileId1.Y, dilation))
                {
                    ids.Add(new UnwrappedTileId(zoom, point.x, point.y));                    
                }

                foreach (var point in GetPointsAround(tileId1.X, tileId1.Y, dilation))
                {
                    ids.Add(new UnwrappedTileId(zoom, point.x, point.y));
                }

                // The next segment starts at this end tile, and the HashSet drops the tiles that
                // repeat.
                tileId0 = tileId1;
            }

            return ids;
        }

        /// <summary>
        /// Yields the (2w+1) squared tiles of a square centred on (x0, y0); for example, w 1 gives
        /// 9 tiles and w 0 gives just the centre.
        /// </summary>
        static IEnumerable<Vector2Int> GetPointsAround(int x0, int y0, int w)
        {
            for (int x = x0 - w; x <= x0 + w; x++)
            {
                for (int y = y0 - w; y <= y0 + w; y++)
                {
                    yield return new Vector2Int(x, y);
                }
            }

        }
        /// <summary>
        /// Bresenham-style line from (x0, y0) to (x1, y1). Each step is widened by w tiles to both
        /// sides along the minor axis.
        /// </summary>
        static IEnumerable<Vector2Int> GetPointsOnLine(int x0, int y0, int x1, int y1, int w = 0)
        {
            // For a steep line the axes are swapped, so that x is always the axis that moves one
            // tile per step.
            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);
            if (steep)
            {
                int t;
                t = x0; // swap x0 and y0
                x0 = y0;
                y0 = t;
                t = x1; // swap x1 and y1
                x1 = y1;
                y1 = t;
            }
            
            // Swapping the endpoints lets the loop always walk x upward, and the set of points
            // stays the same.
            if (x0 > x1)
            {
                int t;

                t = x0; 
                x0 = x1;
                x1 = t;

                t = y0;
                y0 = y1;
                y1 = t;
            }
            
            int dx = x1 - x0;
            int dy = Math.Abs(y1 - y0);
            // The error starts at half of dx and loses dy on each step; when it goes negative, y
            // moves one step and dx is added back. Trace from (0,0) to (4,2): dx 4, dy 2, error 2,
            // giving the tiles (0,0), (1,0), (2,1), (3,1) and (4,2).
            int error = dx / 2;
            int ystep = (y0 < y1) ? 1 : -1;
            int y = y0;
            for (int x = x0; x <= x1; x++)
            {
                for (int i = -w; i <= w; i++)
                {
                    // The band offset i is applied to the minor axis. For steep lines the
                    // coordinates are swapped back, so the output is in the original x, y order.
                    yield return new Vector2Int(steep ? y + i : x, steep ? x : y + i);
                }

                error -= dy;
                if (error < 0)
                {
                    y += ystep;
                    error += dx;
                }
            }
        }
    }
}
