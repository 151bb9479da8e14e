/*
 * Builds a panel with a close button and one danger-styled button for each cache category that has
 * a clearing handler. The constructor walks every DebugBarCacheType value, asks ClearCacheAction
 * for a handler and skips values that have none. Synchronous clearers go through the Action
 * overload of ResourceClear, which logs a warning and returns if the manager is missing.
 * Asynchronous clearers go through the Func<T, Task> overload, which also catches and logs
 * exceptions, and the click starts them with AsyncCall. Managers are fetched from IoC when the
 * button is clicked, not when the panel is built.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;
using IUserSubscriptionManager = Sydenor.Backend.User.Subscription.IUserSubscriptionManager;
using UserSettingsManager = Sydenor.Backend.User.UserSettingsManager;
using IUserSettingsManager = Sydenor.Backend.User.IUserSettingsManager;
using IUserProfileManager = Sydenor.Backend.User.IUserProfileManager;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.AR;
using Sydenor.Backend.Career;

namespace Sydenor.UI.Sys.Debug.DebugBar.Cache
{
    /// <summary>
    /// For testing convenience, clears the cache of certain managers using a list of buttons.
    /// </summary>
    public class DebugBarCache : UitkTemplateScript
    {
        /// <summary>
        /// Built once for the type; Enum.GetValues returns the values sorted by their underlying
        /// value, which sets the button order.
        /// </summary>
        private static DebugBarCacheType[] cacheTypes = (DebugBarCacheType[])Enum.GetValues(typeof(DebugBarCacheType));

        public DebugBarCache(VisualElement root) : base(root)
        {
            // Closing only detaches the template root, as the instance holds no other state.
            root.AssertQ<Button>("CloseButton").clicked += root.RemoveFromHierarchy;

            var list = root.AssertQ("List");
            // Empties whatever the template placed in the list before the generated buttons are
            // added.
            list.Clear();

            foreach (DebugBarCacheType type in cacheTypes)
            {
                Action onClick = ClearCacheAction(type);

                if (onClick == null)
                {
                    continue;
                }

                var button = new Button(onClick);
                button.AddToClassList("danger");
                // The G format prints the enum member name, e.g. AvatarAssets.
                button.text = $"{type:G}";
                list.Add(button);
            }
        }

        /// <summary>
        /// Returns null for any value without a case, so the constructor skips it. Async clearers
        /// are wrapped in a lambda that starts the task through AsyncCall, because a Button takes
        /// only a void Action.
        /// </summary>
        private Action ClearCacheAction(DebugBarCacheType type)
        {
            switch (type)
            {
                case DebugBarCacheType.Activities: return ClearActivities;
                case DebugBarCacheType.Challenges: return ClearChallenges;
                case DebugBarCacheType.AR: return ClearAR;
                case DebugBarCacheType.User: return () => ClearUser().AsyncCall();

                case DebugBarCacheType.Career: return ClearCareer;

                case DebugBarCacheType.AvatarPartsMetadata: return () => ClearAvatarPartsMetadata().AsyncCall();
                case DebugBarCacheType.AvatarUserData: return () => ClearAvatarUserData().AsyncCall();
                case DebugBarCacheType.AvatarAssets: return () => ClearAvatarAssets().AsyncCall();
                default: return null;
            }
        }
        
        /// <summary>
        /// Removes all downloaded avatar assets.
        /// </summary>
        private async Task ClearAvatarAssets()
        {
            await ResourceClear(
                IoC.Get<IAvatarAssetManager>(), "avatar asset manager",
                m => m.ClearAsync()
            );
        }

        private async Task ClearAvatarUserData()
        {
            await ResourceClear(
                IoC.Get<IAvatarInfoManager>(), "avatar info manager",
                m => m.ClearAsync()
            );
        }

        private async Task ClearAvatarPartsMetadata()
        {
            await ResourceClear(
                IoC.Get<IAvatarPartsManager>(), "avatar parts manager",
                m => m.ClearAsync()
            );
        }

        private async Task ClearUser()
        {
            // The as-cast gives null if the registered service does not implement ICachedData, so
            // that case logs a warning instead of throwing.
            var subsManager = IoC.Get<IUserSubscriptionManager>() as ICachedData;

            if (subsManager != null)
            {
                subsManager.ClearCachedData();
            }
            else
                Log.Warn("Can't clear the subscription manager");
            
            // Casts to the concrete UserSettingsManager, so any other implementation of the
            // interface is also reported as not clearable.
            var settingsManager = IoC.Get<IUserSettingsManager>() as UserSettingsManager;

            if (settingsManager != null)
                settingsManager.ClearCachedData();
            else
                Log.Warn("Can't clear the user settings manager");

            // Only this step is awaited; the two clears above are synchronous and finish first.
            var profileManager = IoC.Get<IUserProfileManager>();

            if (profileManager != null)
                await profileManager.ClearCachedDataAsync();
            else
                Log.Warn("Can't clear the user profile manager");

            // Logged even if one or more of the three managers was skipped with a warning.
            Log.Info("Done clearing the cache for the user");
        }

        private void ClearActivities()
        {
            // Called without await. A missing activity manager, or one that does not implement
            // ICachedData, only logs a warning.
            ResourceClear(IoC.Get<IActivityManager>() as ICachedData, "activity manager", 
                m => m.ClearCachedData()
            );
        }
        
        private void ClearChallenges()
        {
            ResourceClear(IoC.Get<IChallengeManager>() as ChallengeManager, "challenge manager",
                m => m.ClearCachedData()
            );
        }

        private void ClearAR()
        {
            ResourceClear(IoC.Get<ARManager>(), "AR manager",
                m => m.ClearCachedData()
            );
        }

        private void ClearCareer()
        {
            ResourceClear(IoC.Get<CareerManager>(), "career manager",
                m => m.ClearCachedData()
            );
        }

        /// <summary>
        /// Synchronous variant: a null resource logs a warning and skips the action. An exception
        /// thrown by the action is not caught here, so the done message is not logged.
        /// </summary>
        private void ResourceClear<T>(T resource, string name, Action<T> action)
        {
            if (resource == null)
            {
                Log.Warn($"Can't clear the {name}");
                return;
            }

            action.Invoke(resource);
            Log.Info($"Done clearing the cache for {name}");
        }

        /// <summary>
        /// Asynchronous variant with the same null check. An exception from the awaited action is
        /// caught and logged with its message, and the success line is then skipped.
        /// </summary>
        private async Task ResourceClear<T>(T resource, string name, Func<T, Task> action)
        {
            if (resource == null)
            {
                Log.Warn($"Can't clear the cache for {name}");
                return;
            }

            try
            {
                await action.Invoke(resource);
            }
            catch (Exception e)
            {
                Log.Warn($"Exception while clearing the cache for {name}: {e.Message}");
                return;
            }

            Log.Info($"Done clearing the cache for {name}");
        }
    }
}
