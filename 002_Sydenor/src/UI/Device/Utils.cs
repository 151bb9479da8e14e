/*
 * Provides device-panel imagery: a signal strength value picks one of four preloaded signal
 * sprites, and a source type maps to its icon resource path.
 */
using System;
using Sydenor.Backend.Device;
using PeldaRia.Maths;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public static class Utils
    {
        private static readonly Sprite[] SignalStrengthSprites = new Sprite[4];

        /// <summary>
        /// The static constructor loads icon-wifi-0 to icon-wifi-3 from Resources once, on first
        /// use of the class; a missing sprite is stored as null.
        /// </summary>
        static Utils()
        {
            for (var i = 0; i < 4; i++)
            {
                SignalStrengthSprites[i] = Resources.Load<Sprite>($"Images/Design3/Devices/icon-wifi-{i}");
            }
        }

        public static Sprite GetSignalStrengthSprite(SignalStrength signalStrength)
        {
            var index = SignalStrength2SpriteIndex(signalStrength.Value);
            return SignalStrengthSprites[index];
        }

        private static int SignalStrength2SpriteIndex(int value)
        {
            // Integer division buckets the value: 20 gives 0, 50 gives 1, 70 gives 2, and 99 or
            // 100 gives 3; -40 gives -1, which the clamp raises to 0.
            return VTMath.Clamp(value / 33, 0, 3);
        }

        /// <summary>
        /// Get device icon path
        /// </summary>
        /// <param name="type">Device type</param>
        /// <returns><see cref="string"/></returns>
        public static string GetIconPath(DeviceSourceType type)
        {
            // Only single source types are listed; any other value, including a combination of
            // flags, throws ArgumentOutOfRangeException.
            return type switch
            {
                DeviceSourceType.CyclingPower => "Images/Design3/Devices/icon-power",
                DeviceSourceType.CyclingSpeedToPower => "Images/Design3/Devices/icon-speed",
                DeviceSourceType.HeartRate => "Images/Design3/Devices/icon-heart-rate",
                DeviceSourceType.CyclingCadence => "Images/Design3/Devices/icon-cadence",
                DeviceSourceType.CyclingControllable => "Images/Design3/Devices/icon-controllable-device",
                DeviceSourceType.RemoteControl => "Images/Design3/Devices/icon-handlebars",
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }
    }
}
