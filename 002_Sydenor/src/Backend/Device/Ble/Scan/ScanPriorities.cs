/*
 * Lists BLE service GUIDs by data type for scanning, taken from BleApiPriorities with the array
 * order preserved.
 */
using System;
using System.Linq;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Device.Ble.Scan
{
    public static class ScanPriorities
    {
        /// <summary>
        /// The controllable list drops CyclingPower while keeping the order of the rest. It is
        /// filtered once, when the type is initialized.
        /// </summary>
        public static readonly Guid[] BikeControllableService = BleApiPriorities.BikeControllablePriorities
            .Where(s => s != BleApi.Services.CyclingPower).ToArray();

        /// <summary>
        /// These fields hold the same array instances as BleApiPriorities, so writing into one
        /// changes both.
        /// </summary>
        public static readonly Guid[] BikePowerServices = BleApiPriorities.BikePowerPriorities;

        public static readonly Guid[] BikeSpeedServices = BleApiPriorities.BikeSpeedPriorities;

        public static readonly Guid[] BikeCadenceServices = BleApiPriorities.BikeCadencePriorities;

        public static readonly Guid[] HearRateServices = BleApiPriorities.HeartRatePriorities;

        /// <summary>
        /// The running lists are marked with ObsoleteRunningMode.
        /// </summary>
        [ObsoleteRunningMode]
        public static readonly Guid[] RunControllableService = BleApiPriorities.RunControllablePriorities;

        [ObsoleteRunningMode]
        public static readonly Guid[] RunPowerServices = BleApiPriorities.RunPowerPriorities;

        [ObsoleteRunningMode]
        public static readonly Guid[] RunSpeedServices = BleApiPriorities.RunSpeedPriorities;

        [ObsoleteRunningMode]
        public static readonly Guid[] RunCadenceServices = BleApiPriorities.RunCadencePriorities;
    }
}
