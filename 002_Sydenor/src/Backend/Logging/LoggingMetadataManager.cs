/*
 * Keeps the session's log tags in one dictionary and turns them into "key:value" strings for
 * metric and log events. Every setter builds a small key-to-value map and passes it to Change.
 * Change raises BeforeTagsChanged and then applies the map under a lock, setting non-empty values
 * and removing keys whose value is null or empty. User, screen, activity and diagnostics each own
 * fixed keys. Clearing an activity removes all four of its keys together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils.Training;
using PeldaRia.Configurations;

namespace Sydenor.Backend.Logging
{
    /// <summary>
    /// Holds the session's log tags as "key:value" pairs; every change raises BeforeTagsChanged first.
    /// </summary>
    public class LoggingMetadataManager : ILoggingMetadataManager
    {
        private readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        /// <summary>
        /// Every read and write of tags holds this lock, so a snapshot never sees a change applied
        /// halfway.
        /// </summary>
        private readonly object tagsLock = new object();

        public event EventHandler BeforeTagsChanged;

        /// <summary>
        /// Starts with no tags at all, not even a build tag.
        /// </summary>
        public LoggingMetadataManager()
        {
        }

        /// <summary>Starts with the build number as the "build" tag.</summary>
        public LoggingMetadataManager(IBuildConfig buildConfig) => Change(new Dictionary<string, string> { ["build"] = buildConfig?.BuildNumber });

        public string[] GetCurrentTagsEnum()
        {
            lock (tagsLock)
            {
                // The snapshot is a fresh array, so later changes don't alter it; for example,
                // {screen: Home} gives "screen:Home".
                return tags.Select(t => t.Key + ":" + t.Value).ToArray();
            }
        }

        public void RegisterUser(IUserProfile user) => Change(new Dictionary<string, string> { ["user"] = user?.FirebaseUid });

        public void UnregisterUser() => Change(new Dictionary<string, string> { ["user"] = null });

        public void SetScreen(string screen) => Change(new Dictionary<string, string> { ["screen"] = screen });

        /// <summary>
        /// A null settings object makes all four values null, which removes the tags instead of
        /// setting them. The ids are written in their ToString form.
        /// </summary>
        public void SetActivity(TrainingPrepareSettingsData settings) => Change(new Dictionary<string, string>
        {
            ["session"] = settings?.SessionId.ToString(),
            ["route"] = settings?.RouteId.ToString(),
            ["workout"] = settings?.WorkoutId.ToString(),
            ["event"] = settings?.EventSessionId,
        });

        public void FinishActivity() => Change(new Dictionary<string, string> { ["session"] = null, ["route"] = null, ["workout"] = null, ["event"] = null });

        public void SetLoggingLevelTag(DiagnosticsLevelType level) => Change(new Dictionary<string, string> { ["diagnostics"] = level.ToString() });

        public void SetCustomTags(IDictionary<string, string> customTags) => Change(customTags);

        /// <summary>
        /// Each key is mapped to null so that Change removes it. Keys that aren't set are ignored,
        /// but a repeated key makes ToDictionary throw ArgumentException.
        /// </summary>
        public void TryRemoveCustomTags(IEnumerable<string> customTagsKeys) => Change(customTagsKeys.ToDictionary(k => k, k => (string)null));

        /// <summary>
        /// A null or empty value removes its tag.
        /// </summary>
        private void Change(IDictionary<string, string> values)
        {
            // The event fires before the lock is taken and before any change, so handlers still
            // see the old tags. It fires even for an empty map.
            BeforeTagsChanged?.Invoke(this, EventArgs.Empty);
            lock (tagsLock)
            {
                foreach (var value in values)
                {
                    if (string.IsNullOrEmpty(value.Value))
                    {
                        tags.Remove(value.Key);
                    }
                    else
                    {
                        tags[value.Key] = value.Value;
                    }
                }
            }
        }
    }
}
