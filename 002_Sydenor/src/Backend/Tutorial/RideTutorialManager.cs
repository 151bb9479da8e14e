using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model;
using ArApp.Bff.Model.Response;
using NLog;
using PeldaRia.Utils.Units;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Tutorial.Model;

namespace Sydenor.Backend.Tutorial
{
    /// <summary>
    /// The user's tutorial ride from the BFF, fetched once: its rider profile and entity, and
    /// the scenario the tutorial ride plays.
    /// </summary>
    public class RideTutorialManager : IRideTutorialManager
    {
        private static readonly ILogger Log = global::PeldaRia.Logging.SydenorLogger.GetLogger();

        private readonly IFeatureFlagManager featureFlagManager;
        private readonly IBffTutorialRideClient client;
        private readonly UnitSystems unitSystem;
        private Task<TutorialRideContractData> tutorialRide;

        public RideTutorialManager(string firebaseUid, IFeatureFlagManager featureFlagManager, IBffTutorialRideClient client, UnitSystem unitSystem)
        {
            this.featureFlagManager = featureFlagManager;
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            this.unitSystem = unitSystem == UnitSystem.English ? UnitSystems.Imperial : UnitSystems.Metric;
        }

        /// <summary>
        /// Without the custom tutorial, or when the ride cannot be had, the rider profile is
        /// Unknown, which starts the plain tutorial.
        /// </summary>
        public async Task<RideTutorialData> GetTutorialDataAsync()
        {
            var ride = featureFlagManager?.GetBool(FeatureFlag.CustomTutorial) == false ? null : await GetTutorialRideAsync(default);
            return new RideTutorialData(
                Enum.TryParse(ride?.RiderType, true, out RideTutorialRiderType riderType) ? riderType : RideTutorialRiderType.Unknown,
                Enum.TryParse(ride?.EntityType, true, out RideTutorialEntityType entityType) ? entityType : RideTutorialEntityType.Workout,
                ride?.EntityId);
        }

        public async Task<RideTutorialScenario> GetRideTutorialScenarioAsync(CancellationToken token)
        {
            var ride = await GetTutorialRideAsync(token);
            return ride?.Scenario.ValueKind == JsonValueKind.Object ? ride.Scenario.Deserialize<RideTutorialScenario>() : null;
        }

        private async Task<TutorialRideContractData> GetTutorialRideAsync(CancellationToken ct)
        {
            try
            {
                tutorialRide ??= client.GetTutorialRideAsync(unitSystem, ct);
                return await tutorialRide;
            }
            catch (Exception e)
            {
                // A failed fetch is not kept, so the next call asks again.
                tutorialRide = null;
                Log.Warn(e, "Tutorial ride could not be loaded: {Message}", e.Message);
                return null;
            }
        }
    }
}
