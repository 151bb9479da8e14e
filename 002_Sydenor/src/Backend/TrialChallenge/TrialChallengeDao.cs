/*
 * Persists per-user trial challenge state in storage under a "trial" directory keyed by the user
 * ID. It keeps two entries: the set of completed task IDs, and a map from task ID to whether its
 * completion was reported to the server. The send map is always read, changed and written back
 * whole, and RemoveAll deletes both entries.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.TrialChallenge
{
    public class TrialChallengeDao : BaseDao
    {
        private readonly string firebaseUid;

        private string TrialUserDirectoryKey => StorageManager.CreateUserKey(firebaseUid, "trial");
        private string CompletedTasksDataKey => StorageManager.CreateKey(TrialUserDirectoryKey, "completedTasks");
        private string SentTasksDataKey => StorageManager.CreateKey(TrialUserDirectoryKey, "sentTasks");

        public TrialChallengeDao(string firebaseUid, IStorageManager storageManager = null) : base(storageManager)
        {
            this.firebaseUid = firebaseUid;
        }

        public HashSet<string> LoadCompletedTasks() 
        {
            // Returns null, not an empty set, when nothing is stored; duplicate IDs in the stored
            // list collapse into one.
            var authors = storage.LoadJson<List<string>>(CompletedTasksDataKey);
            return authors != null ? new HashSet<string>(authors) : null;
        }

        public void Save(HashSet<string> completedTasks)
        {
            if (completedTasks == null)
                throw new ArgumentNullException(nameof(completedTasks));
            
            storage.SaveJson(CompletedTasksDataKey, completedTasks);
        }

        public Dictionary<string, bool> LoadTaskSendingInfo()
        {
            // A missing entry yields an empty map, so callers can index and count it without a
            // null check.
            return storage.LoadJson<Dictionary<string, bool>>(SentTasksDataKey) ?? new Dictionary<string, bool>();
        }

        public void SaveTaskSendingInfo(Dictionary<string, bool> sentTasks)
        {
            if (sentTasks == null)
                throw new ArgumentNullException(nameof(sentTasks));

            storage.SaveJson(SentTasksDataKey, sentTasks);
        }

        public override void RemoveAll()
        {
            storage.Delete(CompletedTasksDataKey);
            storage.Delete(SentTasksDataKey);
        }

        public void SaveUnsentTask(string id)
        {
            UpdateSendingTaskInfo(id, false);
        }

        public void SaveSentTask(string id)
        {
            UpdateSendingTaskInfo(id, true);
        }

        /// <summary>
        /// Read-modify-write of the whole map; a repeated ID overwrites its earlier flag, so false
        /// then true leaves true.
        /// </summary>
        private void UpdateSendingTaskInfo(string id, bool value)
        {
            var sentTasks = LoadTaskSendingInfo();
            sentTasks[id] = value;
            
            SaveTaskSendingInfo(sentTasks);
        }      
    }
}
