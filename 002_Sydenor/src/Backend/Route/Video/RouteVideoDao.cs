/*
 * Stores each route's video metadata as JSON through the storage manager and works out the folders
 * that hold each route's video files. Keys come from StorageManager.CreateKey with "videos", the
 * route id and "info", giving each route its own key under the shared videos key. LoadAll walks
 * that key's sub-keys, skips any whose name is not an integer, and calls Load for the rest, so
 * entries that Load rejects are left out. RouteVideoDownloadProgress holds the byte counts of a
 * download and compares them by value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Route.Video
{
    public class RouteVideoDao : BaseDao
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public RouteVideoDao(IStorageManager storage) : base(storage) { }

        /// <summary>
        /// Loads RouteVideoInfo from storage. Checks if routeId matches.
        /// If file is corrupted, returns null.
        /// In case of wrong routeId, moves file to error dir.
        /// </summary>
        public RouteVideoInfo Load(int routeId)
        {
            string key = GetVideoInfoKey(routeId);
            RouteVideoInfo videoInfo = storage.LoadJson<RouteVideoInfo>(key);

            if (videoInfo == null)
            {
                return null;
            }

            // A stored RouteId that differs from the id in the key means the entry sits under the
            // wrong key, so it is moved aside with MoveError and treated as absent.
            if (videoInfo.RouteId != routeId)
            {
                Log.Error("Load: wrong video RouteId: {RouteId}, key: {Key}", videoInfo.RouteId, key);
                storage.MoveError(key);
                return null;
            }

            return videoInfo;
        }

        public List<RouteVideoInfo> LoadAll()
        {
            string key = GetVideosDirKey();
            var videoInfos = new List<RouteVideoInfo>();

            // The false argument is passed on to GetSubKeys as it stands, and each sub-key name is
            // read as a route id.
            foreach (string subKey in storage.GetSubKeys(key, false))
            {
                bool routeIdParsed = int.TryParse(subKey, out int routeId);
                if (!routeIdParsed)
                {
                    continue;
                }

                RouteVideoInfo videoInfo = Load(routeId);

                if (videoInfo != null)
                {
                    videoInfos.Add(videoInfo);
                }
            }

            return videoInfos;
        }

        public void Save(RouteVideoInfo videoInfo)
        {
            string key = GetVideoInfoKey(videoInfo.RouteId);
            storage.SaveJson(key, videoInfo);
        }

        /// <summary>
        /// Deletes everything under the route's folder key, which covers its videos and its info
        /// entry.
        /// </summary>
        public void Delete(int routeId)
        {
            string folder = GetVideoDirKey(routeId);
            storage.DeleteAll(folder);
        }

        /// <summary>
        /// Only routes whose info comes back from LoadAll are deleted, so a folder without a
        /// readable, matching info entry stays in place.
        /// </summary>
        public override void RemoveAll()
        {
            foreach (RouteVideoInfo video in LoadAll())
            {
                storage.DeleteAll(GetVideoDirKey(video.RouteId));
            }
        }

        /// <summary>
        /// Absolute folder path for a route's videos, made by joining the storage root with the
        /// route's folder key.
        /// </summary>
        public string GetVideoDir(int routeId)
        {
            return Path.Combine(storage.Dir, GetVideoDirKey(routeId));
        }

        private static string GetVideoDirKey(int routeId)
        {
            return StorageManager.CreateKey("videos", routeId);
        }

        public string GetVideosDir()
        {
            return Path.Combine(storage.Dir, GetVideosDirKey());
        }

        private static string GetVideosDirKey()
        {
            return StorageManager.CreateKey("videos");
        }

        private static string GetVideoInfoKey(int routeId)
        {
            return StorageManager.CreateKey("videos", routeId, "info");
        }
    }

    public class RouteVideoDownloadProgress : IEquatable<RouteVideoDownloadProgress>
    {
        public long DownloadedBytes;
        public long TotalBytes;

        /// <summary>
        /// Fraction downloaded: 50 of 200 bytes gives 0.25. With no known total it reports 0
        /// instead of dividing by zero.
        /// </summary>
        public double Value
        {
            get
            {
                return TotalBytes > 0 ? DownloadedBytes * 1d / TotalBytes : 0;
            }
        }

        /// <summary>
        /// Returns a new zeroed instance on each access, so changing one never affects another.
        /// </summary>
        public static RouteVideoDownloadProgress None => new RouteVideoDownloadProgress
        {
            DownloadedBytes = 0,
            TotalBytes = 0
        };

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact-type check means an instance of a derived type never equals a base
            // instance here.
            return GetType() == other.GetType() && this.Equals((RouteVideoDownloadProgress)other);
        }

        public bool Equals(RouteVideoDownloadProgress other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return TotalBytes == other.TotalBytes && DownloadedBytes == other.DownloadedBytes;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(DownloadedBytes, TotalBytes);
        }

        /// <summary>
        /// Handles null on either side: two nulls are equal, and null never equals an instance.
        /// </summary>
        public static bool operator ==(RouteVideoDownloadProgress lhs, RouteVideoDownloadProgress rhs)
        {
            if (lhs is null)
            {
                return rhs is null;
            }

            return lhs.Equals(rhs);
        }

        public static bool operator !=(RouteVideoDownloadProgress lhs, RouteVideoDownloadProgress rhs)
        {
            return !(lhs == rhs);
        }
    }
}
