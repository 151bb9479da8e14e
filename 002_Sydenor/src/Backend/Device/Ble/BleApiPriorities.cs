/*
 * Holds, for each source type, the ordered list of BLE service ids, best first. Each list is built
 * once during static initialization by Read, which uses a comma-separated setting from AppConfig
 * when it is present and otherwise the built-in defaults. The running lists are marked
 * ObsoleteRunningMode, and two of them have no defaults.
 */
using System;
using System.Linq;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble
{
    /// <summary>
    /// The services that supply each source type, best first. The app config may replace a list
    /// with its own comma-separated service ids.
    /// </summary>
    public static class BleApiPriorities
    {
        /// <summary>
        /// Ranked best first: the standard fitness machine service leads and CyclingPower comes
        /// last among the controllable services.
        /// </summary>
        public static readonly Guid[] BikeControllablePriorities = Read(AppConfig.BleBikeControllablePriorities,
            BleApi.Services.FitnessMachine, BleApi.Services.TacxFec, BleApi.Services.ZwiftV1, BleApi.Services.ZwiftV2,
            BleApi.Services.EliteTrainers, BleApi.Services.WattbikeAtom, BleApi.Services.WattbikeAtomX, BleApi.Services.WattbikeProton,
            BleApi.Services.Bkool, BleApi.Services.CycleOps, BleApi.Services.TaxcTrainingService, BleApi.Services.CyclingPower);

        public static readonly Guid[] BikePowerPriorities = Read(AppConfig.BleBikePowerPriorities,
            BleApi.Services.CyclingPower, BleApi.Services.FitnessMachine, BleApi.Services.TacxFec);

        public static readonly Guid[] BikeSpeedPriorities = Read(AppConfig.BleBikeSpeedPriorities,
            BleApi.Services.Csc);

        public static readonly Guid[] BikeCadencePriorities = Read(AppConfig.BleBikeCadencePriorities,
            BleApi.Services.Csc, BleApi.Services.CyclingPower, BleApi.Services.FitnessMachine);

        public static readonly Guid[] HeartRatePriorities = Read(AppConfig.BleHeartRatePriorities,
            BleApi.Services.HeartRate);

        [ObsoleteRunningMode]
        public static readonly Guid[] RunControllablePriorities = Read(AppConfig.BleRunControllablePriorities);

        [ObsoleteRunningMode]
        public static readonly Guid[] RunPowerPriorities = Read(AppConfig.BleRunPowerPriorities);

        [ObsoleteRunningMode]
        public static readonly Guid[] RunSpeedPriorities = Read(AppConfig.BleRunSpeedPriorities, BleApi.Services.Rsc);

        [ObsoleteRunningMode]
        public static readonly Guid[] RunCadencePriorities = Read(AppConfig.BleRunCadencePriorities, BleApi.Services.Rsc);

        /// <summary>
        /// The configured ids when the setting is not empty (ids that do not parse are skipped),
        /// else the defaults.
        /// </summary>
        public static Guid[] Read(string configured, params Guid[] defaults)
        {
            // Null, empty or whitespace-only settings fall back to the defaults; the defaults
            // array itself is returned, not a copy, so the field holds that same array.
            if (string.IsNullOrWhiteSpace(configured))
            {
                return defaults;
            }

            // Each part is trimmed and parsed, and parts that do not parse are dropped; a setting
            // made only of such parts, like "x,y", gives an empty list rather than the defaults.
            return configured.Split(',')
                .Select(s => Guid.TryParse(s.Trim(), out var id) ? id : Guid.Empty)
                .Where(id => id != Guid.Empty)
                .ToArray();
        }
    }
}
