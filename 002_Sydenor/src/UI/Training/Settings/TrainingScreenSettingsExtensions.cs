/*
 * Turns a TrainingScreenSettings into yes/no rules for the training screen. Most of them switch on
 * ActivityTrainingType. Some also look at FocusMode, whether the route is a video route, the event
 * or group ride data, or the user's remote settings read through IUserSettingsManager. When the
 * manager or its settings are null, drafting falls back to true, while warmup, cooldown and
 * ride-next fall back to false. Some rules build on others: CanCountdown calls
 * IsContinueFromLastPositionAvailable, and AllowsInRideBotPartners combines the ghost rider and
 * virtual partner rules.
 */
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.Training.Settings
{
    public static class TrainingScreenSettingsExtensions
    {
        public static bool IsClassicRide(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType == ActivityTrainingType.Route;
        }

        public static bool IsRace(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType == ActivityTrainingType.Race;
        }

        public static bool IsGroupRide(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType == ActivityTrainingType.GroupRide;
        }

        /// <summary>
        /// Races and group rides always count as competitive. An Unspecified type counts only when
        /// EventData is present, as in a spectator session for an event.
        /// </summary>
        public static bool IsCompetitiveMode(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Race => true,
                ActivityTrainingType.Unspecified => settings.EventData != null,
                ActivityTrainingType.GroupRide => true,
                _ => false
            };
        }

        public static bool IsWorkout(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Workout => true,
                ActivityTrainingType.PowerControlWorkout => true,
                ActivityTrainingType.SlopeControlWorkout => true,
                _ => false
            };
        }

        /// <summary>
        /// For Race, EventData is read without a null check, since CreateRace always sets it. For
        /// Unspecified, a null EventData gives false.
        /// </summary>
        public static bool IsMultiLap(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Unspecified => settings.EventData?.IsMultiLap ?? false,
                ActivityTrainingType.Race => settings.EventData.IsMultiLap,
                _ => false
            };
        }

        /// <summary>
        /// Group rides and races follow their own event's drafting flag, and a missing event or
        /// flag counts as enabled. Route and Tutorial follow the user's remote setting. Every other
        /// type returns false, so a Workout never drafts, whatever the user chose.
        /// </summary>
        public static bool IsDraftingEnabled(this TrainingScreenSettings settings, IUserSettingsManager userSettingsManager)
        {
            if (settings.ActivityTrainingType == ActivityTrainingType.GroupRide)
            {
                return settings.GroupRide?.Drafting ?? true;
            }
            else if (settings.ActivityTrainingType == ActivityTrainingType.Race)
            {
                return settings.EventData?.Drafting ?? true;
            }

            // Only these two types reach the user setting. Every other type is cut off here.
            var isAvailable = settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Route => true,
                ActivityTrainingType.Tutorial => true,
                _ => false,
            };

            if (isAvailable == false)
            {
                return false;
            }

            return userSettingsManager?.GetRemoteSettings()?.DraftingEnabled ?? true;
        }

        public static bool IsWarmupEnabled(this TrainingScreenSettings settings, IUserSettingsManager userSettingsManager)
        {
            // A Ride Next route never warms up, even when the user enabled warmup. A normal route
            // follows the user setting, which is false when it is missing.
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Route => !settings.AsRideNext ? userSettingsManager?.GetRemoteSettings()?.WarmupCooldownEnabled ?? false : false,
                ActivityTrainingType.Tutorial => true,
                ActivityTrainingType.Workout => true,
                _ => false
            };
        }

        public static bool IsCooldownEnabled(this TrainingScreenSettings settings, IUserSettingsManager userSettingsManager)
        {
            // Unlike warmup, this ignores AsRideNext. A Ride Next route can still cool down when
            // the user setting allows it.
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Route => userSettingsManager?.GetRemoteSettings()?.WarmupCooldownEnabled ?? false,
                ActivityTrainingType.Tutorial => true,
                ActivityTrainingType.Workout => true,
                _ => false
            };
        }

        public static bool IsRideNextEnabled(this TrainingScreenSettings settings, IUserSettingsManager userSettingsManager)
        {
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Route => userSettingsManager?.GetRemoteSettings()?.RideNextEnabled ?? false,
                ActivityTrainingType.Tutorial => true,
                _ => false
            };
        }

        /// <summary>
        /// All three must hold: no teleport target, a classic route ride, and a route whose
        /// overview completion is InProgress. A missing Route or RouteOverview makes the pattern
        /// fail, giving false.
        /// </summary>
        public static bool IsContinueFromLastPositionAvailable(this TrainingScreenSettings settings)
        {
            return !settings.ImmediateTeleportToUser
            && settings.ActivityTrainingType == ActivityTrainingType.Route
            && settings.Route?.RouteOverview?.Completion is Backend.Route.RouteCompletion.InProgress;
        }

        public static bool CanAutoStart(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Route => true,
                ActivityTrainingType.CreatorPreview => true,
                ActivityTrainingType.Tutorial => true,
                _ => false
            };
        }

        /// <summary>
        /// Focus mode removes ghost riders for every type. A Route ride is also excluded when its
        /// route is known not to be a video route. A Route ride with a null Route passes the guard,
        /// because null == false is false, and so returns true.
        /// </summary>
        public static bool CanHaveGhostRiders(this TrainingScreenSettings settings)
        {
            if (settings.FocusMode || (settings.ActivityTrainingType == ActivityTrainingType.Route && settings.Route?.IsVideoRoute == false))
            {
                return false;
            }

            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Race => false,
                ActivityTrainingType.GroupRide => false,
                _ => true
            };
        }

        public static bool CanPinDrag(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Route => true,
                ActivityTrainingType.CreatorPreview => true,
                _ => false
            };
        }

        public static bool CanFindRider(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.FreeRide => true,
                ActivityTrainingType.Route => true,
                _ => false
            };
        }

        public static bool CanHaveVirtualLeader(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType == ActivityTrainingType.GroupRide;
        }

        /// <summary>
        /// For a group ride, GroupRide is read without a null check, so this relies on the settings
        /// having come from CreateGroupRide.
        /// </summary>
        public static bool CanChangeRealityLevel(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.FreeRide => true,
                ActivityTrainingType.Route => true,
                ActivityTrainingType.CreatorPreview => true,
                ActivityTrainingType.GroupRide => settings.GroupRide.Mode == GroupRideMode.Reality,
                _ => false
            };
        }

        public static bool CanCountdown(this TrainingScreenSettings settings)
        {
            // A route ride skips the countdown when it teleports to a rider or resumes from the
            // last position. For example, an in-progress route without a teleport target has no
            // countdown.
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Route => !settings.ImmediateTeleportToUser && !settings.IsContinueFromLastPositionAvailable(),
                ActivityTrainingType.Tutorial => true,
                ActivityTrainingType.Workout => true,
                _ => false,
            };
        }

        public static bool CanPause(this TrainingScreenSettings settings)
        {
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.FreeRide => true,
                ActivityTrainingType.Route => true,
                ActivityTrainingType.Tutorial => true,
                ActivityTrainingType.Workout => true,
                ActivityTrainingType.CreatorPreview => true,
                _ => false
            };
        }

        public static bool CanAutoPause(this TrainingScreenSettings settings)
        {
            // Allowed by default. Only races, group rides and tutorials opt out, so workouts and
            // creator previews can auto-pause.
            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Race => false,
                ActivityTrainingType.GroupRide => false,
                ActivityTrainingType.Tutorial => false,
                _ => true,
            };
        }

        /// <summary>
        /// Uses the same focus mode and non-video route guard as CanHaveGhostRiders. On top of
        /// that, an Unspecified type only allows partners when there is no event.
        /// </summary>
        public static bool CanHaveVirtualPartners(this TrainingScreenSettings settings)
        {
            if (settings.FocusMode || (settings.ActivityTrainingType == ActivityTrainingType.Route && settings.Route?.IsVideoRoute == false))
            {
                return false;
            }

            return settings.ActivityTrainingType switch
            {
                ActivityTrainingType.Race => false,
                ActivityTrainingType.Unspecified => settings.EventData == null,
                ActivityTrainingType.GroupRide => false,
                _ => true,
            };
        }

        /// <summary>
        /// Only the focus mode and non-video route guard applies. Every other case returns true,
        /// including races and workouts.
        /// </summary>
        public static bool CanHaveRouteSegments(this TrainingScreenSettings settings)
        {
            if(settings.FocusMode || (settings.ActivityTrainingType == ActivityTrainingType.Route && settings.Route?.IsVideoRoute == false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Bot riders (ghost riders, pace partners, virtual partners) ride along only where both
        /// ghost riders and virtual partners are allowed.
        /// </summary>
        public static bool AllowsInRideBotPartners(this TrainingScreenSettings settings) =>
            settings.CanHaveGhostRiders() && settings.CanHaveVirtualPartners();

        /// <summary>The session is connected to a multiplayer server, so other riders can be there.</summary>
        public static bool CanMultiplayer(this TrainingScreenSettings settings) => settings.MultiplayerServerInfo != null;
    }
}
