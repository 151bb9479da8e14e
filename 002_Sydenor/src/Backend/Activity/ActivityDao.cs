/*
 * Stores and reads a user's activity records as JSON in local storage, keeping the two record
 * formats, ActivityData and ActivityUploadData, in separate per-user directories built from
 * firebaseUid. The two GetActivityKey overloads build every key, so which directory a record type
 * uses is decided in one place. Load checks that a stored record belongs to this user before
 * returning it. LoadAll, Delete and RemoveAll build on that single-record path by listing or
 * clearing the directories.
 */
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using ArApp.Bff.Model;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.Activity.Model.Upload;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using PeldaRia.Logging;
using NLog;

namespace Sydenor.Backend.Activity
{
    public class ActivityDao : BaseDao, IActivityDao
    {
        /// <summary>
        /// Every key this instance builds is scoped to firebaseUid, so one instance only ever sees
        /// one user's records.
        /// </summary>
        public ActivityDao(string firebaseUid)
            : base(null)
        {
            this.firebaseUid = firebaseUid;
        }

        private readonly string firebaseUid;

        #region IActivityDao

        public T Load<T>(Guid localId) where T : class, IActivityData
        {
            string key = GetActivityKey<T>(localId);
            T activityData = storage.LoadJson<T>(key);
            if (activityData == null)
            {
                return null;
            }
            
            // A record whose stored owner differs from this user is moved to the error area and
            // reported as missing, so callers never receive another user's record.
            string userId = ActivityDataAdapter.GetFirebaseUid(activityData);
            if (userId != firebaseUid)
            {
                Log.Error("Load: wrong UserId: {UserId}, key: {Key}", userId, key);
                storage.MoveError(key);
                return null;
            }
            // A LocalId mismatch is logged and the entry is moved to the error area, yet the
            // loaded object is still returned to the caller.
            if (activityData.LocalId != localId)
            {
                Log.Error("Load: wrong LocalId: {LocalId}, key: {Key}", activityData.LocalId, key);

                storage.MoveError(key);
            }
            return activityData;
        }

        public void Save(IActivityData activity)
        {
            if (activity == null)
            {
                return;
            }

            Guid localId = activity.LocalId;
            // Without a LocalId there is no key to store under, so the record is dropped with an
            // error log instead of being saved.
            if (localId == Guid.Empty)
            {
                Log.Error("Cannot save activity without LocalId!");
                return;
            }
            
            string key = GetActivityKey(activity);

            Log.Info("Saving activity data to local storage -- LocalId: {LocalId}", localId);

            storage.SaveJson(key, activity, p =>
            {
                p.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
            });
        }
        
        public List<T> LoadAll<T>() where T : class, IActivityData
        {
            List<T> result = new List<T>();

            // T picks the directory, and each sub-key there is expected to be a LocalId; entries
            // whose name does not parse as a Guid are skipped.
            IEnumerable<string>? keys = typeof(T) == typeof(ActivityData)
                ? storage.GetSubKeys(LegacyActivitiesUserDirectoryKey)
                : storage.GetSubKeys(ActivitiesUserDirectoryKey); 
            foreach (string key in keys)
            {
                if (!Guid.TryParse(key, out Guid id))
                {
                    continue;
                }

                // Load can still return null, for example when the owner check moves the entry
                // away, so such entries are left out of the result.
                T data = Load<T>(id);
                if (data != null)
                {
                    result.Add(data);
                }
            }

            return result;
        }

        public void Delete(Guid id)
        {
            if (id == Guid.Empty)
            {
                Log.Error("Cannot delete activity without LocalId");
                return;
            }

            // Both format keys are removed because the id alone does not say which format was
            // stored for it.
            storage.Delete(GetActivityKey<ActivityUploadData>(id));
            storage.Delete(GetActivityKey<ActivityData>(id));
        }
        #endregion

        public override void RemoveAll()
        {
            string[] keys = {LegacyActivitiesUserDirectoryKey, ActivitiesUserDirectoryKey};

            foreach (string key in keys)
            {
                // Each Guid-named entry in either directory goes through Delete, which clears both
                // formats for that id.
                foreach (string id in storage.GetSubKeys(key))
                {
                    if (Guid.TryParse(id, out Guid localId))
                    {
                        Delete(localId);
                    }
                }
            }
        }

        #region Private

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private string LegacyActivitiesUserDirectoryKey => StorageManager.CreateUserKey(firebaseUid, "activitiesNew");
        private string ActivitiesUserDirectoryKey => StorageManager.CreateUserKey(firebaseUid, "activities");

        /// <summary>
        /// Chooses the key by the object's runtime type, so a record passed as IActivityData still
        /// lands in its own format's directory; any other type throws InvalidOperationException.
        /// </summary>
        private string GetActivityKey<T>(T activityData) where T : IActivityData => activityData switch
        {
            ActivityData => GetActivityKey<ActivityData>(activityData.LocalId),
            ActivityUploadData => GetActivityKey<ActivityUploadData>(activityData.LocalId),
            _ => throw new InvalidOperationException($"Unsupported activity data type: {typeof(T)}")
        };

        /// <summary>
        /// ActivityData maps to the directory named activitiesNew and ActivityUploadData to the one
        /// named activities; Load and Delete both rely on this mapping, and LoadAll uses the same
        /// pairing.
        /// </summary>
        private string GetActivityKey<T>(Guid localId) where T : IActivityData {
            Type type = typeof(T);
            if (type == typeof(ActivityData)) {
                return StorageManager.CreateKey(LegacyActivitiesUserDirectoryKey, localId);
            } else if (type == typeof(ActivityUploadData)) {
                return StorageManager.CreateKey(ActivitiesUserDirectoryKey, localId);
            } else {
                throw new InvalidOperationException($"Unsupported activity data type: {typeof(T)}");
            }
        }

        #endregion
    }
}
