using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.Backend.Snapshots.Model
{
    /// <summary>
    /// Bytes of a media file to upload and their MIME type.
    /// </summary>
    public abstract class BaseSharedMediaInfo
    {
        public byte[] Data { get; protected set; }
        public string ContentType { get; protected set; }
    }

    /// <summary>
    /// A picture taken during a ride, for one training session. It is encoded (JPEG or PNG, as the
    /// upload link asks) just before the upload.
    /// </summary>
    public class SnapshotImageInfo : BaseSharedMediaInfo
    {
        private SnapshotImageInfo(Texture2D texture, Guid trainingSessionId, SnapshotImageType type)
        {
            Texture = texture;
            TrainingSessionId = trainingSessionId;
            SnapshotType = type;
        }

        public Texture2D Texture { get; }
        public Guid TrainingSessionId { get; }
        public SnapshotImageType SnapshotType { get; }

        public static SnapshotImageInfo CreateManualSnapshot(Texture2D texture, Guid sessionId) => new(texture, sessionId, SnapshotImageType.Snapshot);
        public static SnapshotImageInfo CreateAutoSnapshot(Texture2D texture, Guid sessionId) => new(texture, sessionId, SnapshotImageType.AutoSnapshot);
        public static SnapshotImageInfo CreateLevelUpImage(Texture2D texture, Guid sessionId) => new(texture, sessionId, SnapshotImageType.LevelUp);
        public static SnapshotImageInfo CreatePersonalRecordImage(Texture2D texture, Guid sessionId) => new(texture, sessionId, SnapshotImageType.PersonalRecord);
        public static SnapshotImageInfo CreateRouteSegmentAccomplishmentImage(Texture2D texture, Guid sessionId) => new(texture, sessionId, SnapshotImageType.RouteSegmentAccomplishment);

        public void EncodeToJpg()
        {
            Data = Texture.EncodeToJPG();
            ContentType = "image/jpeg";
        }

        public void EncodeToPng()
        {
            Data = Texture.EncodeToPNG();
            ContentType = "image/png";
        }
    }

    /// <summary>
    /// A stored media file: its link, and its name and extension as the link's last path part.
    /// </summary>
    public class RemoteStorageMediaInfo
    {
        public RemoteStorageMediaInfo(string url)
        {
            Url = url;
            var path = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.AbsolutePath : url ?? string.Empty;
            Name = path.Substring(path.LastIndexOf('/') + 1);
            var dot = Name.LastIndexOf('.');
            Extension = dot >= 0 ? Name.Substring(dot + 1).ToLowerInvariant() : string.Empty;
        }

        public string Url { get; }
        public string Name { get; }
        public string Extension { get; }
    }

    /// <summary>
    /// The media of a session to keep with its activity; the activity is named by its server id,
    /// or by its local id until it is uploaded.
    /// </summary>
    public class PersistMediaActivityInfo
    {
        public PersistMediaActivityInfo(string activityId, Guid activityLocalId, Guid activitySessionId, List<string> mediaNames)
        {
            ActivityId = activityId;
            ActivityLocalId = activityLocalId;
            ActivitySessionId = activitySessionId;
            MediaNames = mediaNames ?? new List<string>();
        }

        public string ActivityId { get; set; }
        public Guid ActivityLocalId { get; }
        public Guid ActivitySessionId { get; }
        public List<string> MediaNames { get; }
    }

    public static class SnapshotImageTypeExtensions
    {
        /// <summary>
        /// The type's name in upload links and stored file names; no name is part of another.
        /// </summary>
        public static string ToSnapshotString(this SnapshotImageType type) => type switch
        {
            SnapshotImageType.AutoSnapshot => "auto",
            SnapshotImageType.LevelUp => "levelup",
            SnapshotImageType.PersonalRecord => "personalrecord",
            SnapshotImageType.RouteSegmentAccomplishment => "segment",
            _ => "snapshot",
        };
    }
}
