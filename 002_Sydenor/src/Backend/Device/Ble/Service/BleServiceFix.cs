/*
 * Applies per-characteristic corrections to raw BLE responses. A static table maps characteristic
 * GUIDs to fix objects, and Fix looks up the incoming characteristic and hands it the requested
 * fix flags. Each fix object is created on first use and then shared.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Device.Ble.Characteristic;
using Sydenor.Backend.Device.Ble.CyclingPower;
using Sydenor.Backend.Device.Ble.Ftms;
using Sydenor.Backend.Device.Ble.HwInterface;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ble.Service
{
    public static class BleServiceFix
    {
        /// <summary>
        /// Lazy with a factory defaults to thread-safe creation, so concurrent first lookups build
        /// only one fix instance.
        /// </summary>
        private static readonly Dictionary<Guid, Lazy<BaseCharacteristicFix>> chFixes = new Dictionary<Guid, Lazy<BaseCharacteristicFix>>
        {
            {
                BleApi.Characteristics.CyclingPowerMeasurement,
                new Lazy<BaseCharacteristicFix>(() => new MeasurementFix())
            },
            {
                BleApi.Characteristics.CyclingPowerFeature,
                new Lazy<BaseCharacteristicFix>(() => new Backend.Device.Ble.CyclingPower.FeatureFix())
            },
            {
                BleApi.Characteristics.FitnessMachineFeature,
                new Lazy<BaseCharacteristicFix>(() => new Backend.Device.Ble.Ftms.FeatureFix())
            },
        };

        public static void Fix(FixType fixesToApply, BleCharacteristicInfo characteristic, BleResponse<byte[]> response)
        {
            // FixType.None returns before the table lookup. Characteristics missing from the table
            // are left unchanged.
            if (fixesToApply == FixType.None)
            {
                return;
            }
            
            if (chFixes.TryGetValue(characteristic.Id, out var fix))
            {
                fix.Value.Fix(fixesToApply, characteristic, response);
            }
        }
    }
}
