using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Consts;
using System.Collections.Generic;
using UnityEngine;

namespace Sydenor.UI.Training.LiveSegment
{
    /// <summary>
    /// A class whose main role is to create different <see cref="StravaRider"/>s
    /// from avatar presets matching one of the real riders
    /// </summary>
    public static class StravaRidersFactory
    {
        /// <summary>
        /// Maps each effort type and rider gender to an avatar preset id. A pair missing from this
        /// table yields a null preset id in PresetId, so a new effort type needs both genders added
        /// here.
        /// </summary>
        private static readonly Dictionary<(EffortType, UserGender), string> Presets = new()
        {
            { (EffortType.Kom, UserGender.Male), "49" },
            { (EffortType.Kom, UserGender.Female), "50" },
            { (EffortType.Qom, UserGender.Male), "51" },
            { (EffortType.Qom, UserGender.Female), "52" },
            { (EffortType.Pr, UserGender.Male), "53" },
            { (EffortType.Pr, UserGender.Female), "54" },
        };

        /// <summary>
        /// Returns null rather than throwing when the pair is unknown. The null is passed straight
        /// on to GetPresetData.
        /// </summary>
        private static string PresetId(EffortType type, UserGender gender)
        {
            return Presets.TryGetValue((type, gender), out var id) ? id : null;
        }

        /// <summary>
        /// Exposes every preset id, for example so all of them can be loaded before any Strava
        /// rider is created.
        /// </summary>
        public static IEnumerable<string> GetAllPresets() => Presets.Values;

        /// <summary>
        /// Create a <see cref="StravaRider"/> that is supposed to mimic the KOM rider
        /// of a Strava Live Segment
        /// </summary>
        /// <param name="realRider">A <see cref="Rider"/> whom to compare in generating setup.
        /// The end result is to have a fake KOM rider whose preset setup (bike, avatar, etc) matches the gender of the
        /// <see cref="realRider"/></param>
        /// <param name="segment">The <see cref="TrainingLiveSegment"/> for which to create a KOM <see cref="StravaRider"/>. If there is no
        /// KOM effort in the <see cref="TrainingLiveSegment"/>'s <see cref="LiveSegmentData"/>, this method will return null</param>
        /// <param name="spawnDistance">The KOM rider's distance AHEAD of the <see cref="realRider"/></param>
        /// <param name="assetInstanceManager">A <see cref="IAssetInstanceManager"/> used to load avatar pieces</param>
        public static StravaRider CreateKom(RouteRider realRider, TrainingLiveSegment segment, double spawnDistance, IAssetInstanceManager assetInstanceManager)
        {
            // return null if any essential parameters are null
            // ReSharper disable once MergeNullableIntoParenthesis
            if (null == realRider || null == segment) return null;

            // create sttings
            var settings = CreateSettings(realRider, segment, EffortType.Kom, spawnDistance, assetInstanceManager);

            // bring in the KOM effort
            settings.Effort = segment.Data.Efforts.Find(e => e.Type == EffortType.Kom);

            // return null if we weren't able to find the KOM effort
            if (null == settings.Effort) return null;

            // return a rider configured with respect to our settings
            return new StravaRider(settings, 3, 0.5);
        }

        /// <summary>
        /// Create a <see cref="StravaRider"/> that is supposed to mimic the QOM rider
        /// of a Strava Live Segment
        /// </summary>
        /// <param name="realRider">A <see cref="Rider"/> whom to compare in generating setup.
        /// The end result is to have a fake QOM rider whose preset setup (bike, avatar, etc) matches the gender of the
        /// <see cref="realRider"/></param>
        /// <param name="segment">The <see cref="TrainingLiveSegment"/> for which to create a QOM <see cref="StravaRider"/>. If there is no
        /// QOM effort in the <see cref="TrainingLiveSegment"/>'s <see cref="LiveSegmentData"/>, this method will return null</param>
        /// <param name="spawnDistance">The QOM rider's distance AHEAD of the <see cref="realRider"/></param>
        /// <param name="assetInstanceManager">A <see cref="IAssetInstanceManager"/> used to load avatar pieces</param>
        public static StravaRider CreateQom(RouteRider realRider, TrainingLiveSegment segment, double spawnDistance, IAssetInstanceManager assetInstanceManager)
        {
            // return null if any essential parameters are null
            // ReSharper disable once MergeNullableIntoParenthesis
            if (null == realRider || null == segment) return null;

            // create sttings
            var settings = CreateSettings(realRider, segment, EffortType.Qom, spawnDistance, assetInstanceManager);

            // bring in the QOM effort
            settings.Effort = segment.Data.Efforts.Find(e => e.Type == EffortType.Qom);

            // return null if we weren't able to find the QOM effort
            if (null == settings.Effort) return null;

            // return a rider configured with respect to our settings
            return new StravaRider(settings, 3, 0.5);
        }

        /// <summary>
        /// Create a <see cref="StravaRider"/> that is supposed to mimic the PR rider
        /// of a Strava Live Segment
        /// </summary>
        /// <param name="realRider">A <see cref="Rider"/> whom to compare in generating setup.
        /// The end result is to have a fake PR rider whose preset setup (bike, avatar, etc) matches the gender of the
        /// <see cref="realRider"/></param>
        /// <param name="segment">The <see cref="TrainingLiveSegment"/> for which to create a PR <see cref="StravaRider"/>. If there is no
        /// PR effort in the <see cref="TrainingLiveSegment"/>'s <see cref="LiveSegmentData"/>, this method will return null</param>
        /// <param name="spawnDistance">The PR rider's distance AHEAD of the <see cref="realRider"/></param>
        /// <param name="assetInstanceManager">A <see cref="IAssetInstanceManager"/> used to load avatar pieces</param>
        public static StravaRider CreatePr(RouteRider realRider, TrainingLiveSegment segment, double spawnDistance, IAssetInstanceManager assetInstanceManager)
        {
            // return null if any essential parameters are null
            // ReSharper disable once MergeNullableIntoParenthesis
            if (null == realRider || null == segment) return null;

            // create sttings
            var settings = CreateSettings(realRider, segment, EffortType.Pr, spawnDistance, assetInstanceManager);

            // bring in the PR effort
            settings.Effort = segment.Data.Efforts.Find(e => e.Type == EffortType.Pr);

            // return null if we weren't able to find the PR effort
            if (null == settings.Effort) return null;

            // return a rider configured with respect to our settings
            return new StravaRider(settings, 3, 0.5);
        }

        /// <summary>
        /// Settings are built before the effort is looked up, so the preset is loaded even when the
        /// caller then returns null for a missing effort.
        /// </summary>
        private static StravaRiderSettings CreateSettings(RouteRider realRider, TrainingLiveSegment segment, EffortType type, double spawnDistance, IAssetInstanceManager assetInstanceManager)
        {
            // generate bike and avatar setup from the preset for the effort type and the real rider's gender, in a Strava color
            var setup = GetSetup(PresetId(type, realRider.Gender), Colors.Strava, assetInstanceManager);

            // return a rider configured with respect to our settings
            return new StravaRiderSettings
            {
                Weight = realRider.Weight,
                BikePhysicalModelProperties = setup.GetBikePropertiesFromSetup(assetInstanceManager),
                Route = realRider.Route,
                Segment = segment,
                RealRiderDistanceGap = spawnDistance,
                SpawnDistance = realRider.LapDistance - spawnDistance,
                Gender = realRider.Gender,
                UserColor = Colors.Strava,
                AvatarSetup = setup
            };
        }

        /// <summary>
        /// Builds the avatar from the preset and then replaces its clothes colour, so every preset
        /// rider wears the same colour whatever the preset holds.
        /// </summary>
        private static UserAvatarSetup GetSetup(string presetId, Color clothesColor, IAssetInstanceManager assetInstanceManager)
        {
            var presetData = assetInstanceManager.GetPresetData(presetId);
            var setup = new UserAvatarSetupBuilder().WithPreset(presetData).Build();

            // This must follow Build, because the override applies to the finished setup and would
            // otherwise be replaced by the preset's own colours.
            setup.OverrideColors(clothesColor: clothesColor.ToUnityColorString());
            return setup;
        }
    }
}
