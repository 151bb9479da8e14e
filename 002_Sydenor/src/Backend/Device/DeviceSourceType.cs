/*
 * Defines one-bit flags for the data sources a device provides, so they combine, e.g. CyclingPower
 * | HeartRate is 0x0005, and the interface a device connects through.
 */
using System;
using Sydenor.Backend.Utils;
using UnityEngine.Assertions;

namespace Sydenor.Backend.Device
{
    [Flags]
    public enum DeviceSourceType : ushort
    {
        None = 0,
        CyclingPower = 0x0001,
        CyclingSpeedToPower = 0x0002,
        HeartRate = 0x0004,
        CyclingCadence = 0x0008,
        CyclingControllable = 0x0010,
        [ObsoleteRunningMode] RunningPower = 0x0020,
        [ObsoleteRunningMode] RunningSpeed = 0x0040,
        [ObsoleteRunningMode] RunningCadence = 0x0080,
        [ObsoleteRunningMode] RunningControllable = 0x0100,
        RemoteControl = 0x0200,
    }

    public enum ConnectionInterface
    {
        /// <summary>
        /// None is -1, so Simulator takes zero, which is the enum's default value.
        /// </summary>
        None = -1,
        Simulator = 0,
        BLE = 1,
        ANT = 2,
        WFTNP = 3
    }
}
