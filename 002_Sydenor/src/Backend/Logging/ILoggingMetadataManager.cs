/*
 * Contract for the context that log tags are built from: a registered user, the current screen, a
 * running activity, a logging-level tag and custom key-value tags. GetCurrentTagsEnum returns the
 * tags as a string array, and each Set or Register call has an Unregister, Finish or TryRemove
 * partner.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils.Training;

namespace Sydenor.Backend.Logging
{
    public interface ILoggingMetadataManager
    {
        event EventHandler BeforeTagsChanged;

        string[] GetCurrentTagsEnum();
        
        void RegisterUser(IUserProfile user);
        void UnregisterUser();

        void SetScreen(string screen);
        void SetActivity(TrainingPrepareSettingsData settings);
        void FinishActivity();

        void SetLoggingLevelTag(DiagnosticsLevelType level);

        void SetCustomTags(IDictionary<string, string> customTags);
        void TryRemoveCustomTags(IEnumerable<string> customTagsKeys);
    }
}
