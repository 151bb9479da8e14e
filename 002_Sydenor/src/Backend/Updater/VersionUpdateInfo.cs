using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.Updater
{
    /// <summary>
    /// The newest and the oldest still served version of this platform, as last fetched.
    /// </summary>
    public class VersionUpdateInfo
    {
        public string LatestVersion { get; set; }
        public string MinimalVersion { get; set; }
        public List<string> Description { get; set; }
        public string Url { get; set; }
        public bool CdnInstallation { get; set; }
        public DateTime TimeStamp { get; set; }
    }

    /// <summary>
    /// Keeps the last fetched update information, so a start within its validity needs no fetch.
    /// </summary>
    public class VersionUpdateInfoDao : BaseDao
    {
        private const string StorageKey = "versionUpdateInfo";

        public VersionUpdateInfoDao() : base(null)
        {
        }

        public VersionUpdateInfo Load() => storage.LoadJson<VersionUpdateInfo>(StorageKey);

        public void Save(VersionUpdateInfo info) => storage.SaveJson(StorageKey, info);

        public override void RemoveAll() => storage.Delete(StorageKey);
    }
}
