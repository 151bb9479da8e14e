/*
 * Reads a rider's current value for an attribute shown in the UI, and picks a map colour for a
 * networked rider by ride mode. Each read also sets an out flag saying whether the rider supports
 * the underlying backend attribute. Plain attributes map one-to-one onto backend attributes.
 * Percent of FTP and watts per kilogram are derived from power. Zone attributes need the user's
 * zone tables, which only the RealRider overload takes in. It passes them through GetZoneOrThrow,
 * which turns the live reading into a zone number.
 */
using System;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Device;
using UnityEngine;

namespace Sydenor.UI.Training.Extensions
{
    public static class RiderExtension
    {
        /// <summary>
        /// Zone attributes need a RealRider plus the user's zones; every other attribute goes to
        /// the SydenorRider overload below.
        /// </summary>
        public static double GetCurrentValue(
            this RealRider rider,
            UiSydenorAttribute attribute,
            IUserZonesContainer userZones,
            out bool support)
        {
            // Non-zone attributes go to rider.GetCurrentValue without the zones. Any attribute not
            // listed here reaches the ArgumentOutOfRangeException below.
            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                case UiSydenorAttribute.Cadence:
                case UiSydenorAttribute.Speed:
                case UiSydenorAttribute.Distance:
                case UiSydenorAttribute.Power:
                case UiSydenorAttribute.Ftp:
                case UiSydenorAttribute.WKG:
                    return rider.GetCurrentValue(attribute, out support);
				
				case UiSydenorAttribute.HeartRateZone:
                    return GetHeartRateZoneOrThrow(rider, userZones, out support);
                
                case UiSydenorAttribute.PowerZone:
                    return GetPowerZoneOrThrow(rider, userZones, out support);
            }

            support = false;
            throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
        }
        
        public static double GetCurrentValue(
            this SydenorRider rider,
            UiSydenorAttribute attribute,
            out bool support)
        {
            // Every case sets support before it returns. A caller can then tell an unsupported
            // sensor (support false) from a supported one that has no reading yet (support true,
            // value NaN).
            switch (attribute)
            {
                case UiSydenorAttribute.HeartRate:
                    support = rider.SupportAttribute(Backend.SydenorAttribute.HeartRate);
                    return rider.GetCurrentValue(Backend.SydenorAttribute.HeartRate);
                
                case UiSydenorAttribute.Cadence:
                    support = rider.SupportAttribute(Backend.SydenorAttribute.Cadence);
                    return rider.GetCurrentValue(Backend.SydenorAttribute.Cadence);
                
                case UiSydenorAttribute.Speed:
                    support = rider.SupportAttribute(Backend.SydenorAttribute.Speed);
                    return rider.GetCurrentValue(Backend.SydenorAttribute.Speed);
                
                case UiSydenorAttribute.Distance:
                    support = rider.SupportAttribute(Backend.SydenorAttribute.Distance);
                    return rider.GetCurrentValue(Backend.SydenorAttribute.Distance);
                
                case UiSydenorAttribute.Power:
                    support = rider.SupportAttribute(Backend.SydenorAttribute.Power);
                    return rider.GetCurrentValue(Backend.SydenorAttribute.Power);
                
                case UiSydenorAttribute.Ftp:
                {
                    // Support follows power because this value is derived entirely from the power
                    // reading.
                    support = rider.SupportAttribute(Backend.SydenorAttribute.Power);

                    var power = rider.GetCurrentValue(Backend.SydenorAttribute.Power);

                    // A missing power reading or an FTP of zero or less gives NaN rather than
                    // dividing by zero.
                    if (double.IsNaN(power) || rider.Ftp <= 0)
                    {
                        return double.NaN;
                    }

                    // The result is power as a percentage of FTP. For example, 250 W with an FTP
                    // of 200 gives 250 * 100 / 200 = 125.
                    return power * 100 / rider.Ftp;
                }
                
                case UiSydenorAttribute.WKG:
                {
                    support = rider.SupportAttribute(Backend.SydenorAttribute.Power);

                    var power = rider.GetCurrentValue(Backend.SydenorAttribute.Power);

                    // A weight of zero or less gives NaN, which guards the division below.
                    if (double.IsNaN(power) || rider.Weight <= 0)
                    {
                        return double.NaN;
                    }

                    // For example, 300 W for a 75 kg rider gives 300 / 75 = 4.
                    return power / rider.Weight;
                }
                
                // This overload has no zone tables, so zone attributes are reported as unsupported
                // with no value. The RealRider overload is the one that computes them.
                case UiSydenorAttribute.PowerZone: 
                case UiSydenorAttribute.HeartRateZone:
                    support = false;
                    return double.NaN;
            }

            support = false;
            throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
        }
        
        /// <summary>
        /// Ride mode picks the rider's colour. GroupRide and Race use fixed RGBA values, and any
        /// unlisted mode gets the same colour as Ride.
        /// </summary>
        public static Color GetNetRiderColor(this NetRider rider) => rider.RideMode switch
        {
            NetRiderRideMode.Ride => Colors.Design3.NonContextual.Eucalyptus.Default,
            NetRiderRideMode.GroupRide => new Color32(208, 76, 247, 255),
            NetRiderRideMode.Race => new Color32(216, 58, 86, 255),
            NetRiderRideMode.Workout => Colors.Design3.NonContextual.JeansBlue.Default,
            _ => Colors.Design3.NonContextual.Eucalyptus.Default
        };

        private static double GetHeartRateZoneOrThrow(
            SydenorRider rider,
            IUserZonesContainer userZones,
            out bool support)
        {
            // If userZones is null, the null-conditional passes null zones along, so
            // GetZoneOrThrow throws.
            return GetZoneOrThrow(rider, UiSydenorAttribute.HeartRateZone, Backend.SydenorAttribute.HeartRate, userZones?.GetZone(ZoneType.HeartRate), out support);
        }

        private static double GetPowerZoneOrThrow(SydenorRider rider, IUserZonesContainer userZones, out bool support)
        {
            return GetZoneOrThrow(rider, UiSydenorAttribute.PowerZone, Backend.SydenorAttribute.Power, userZones?.GetZone(ZoneType.Power), out support);
        }

        private static double GetZoneOrThrow(
            SydenorRider rider,
            UiSydenorAttribute zoneAttribute,
            Backend.SydenorAttribute attribute,
            IUserZoneItemsContainer zones,
            out bool support)
        {
            // Zone tables that are missing for either reason (a null container, or a container
            // that returns no table for this zone type) raise an exception instead of returning
            // NaN. The zone attribute is named in the message. support is not set on this path.
            if (zones is null)
            {
                throw new ArgumentNullException(nameof(zones), $"{nameof(zones)} should not be null for {zoneAttribute}");
            }

            support = rider.SupportAttribute(attribute);

            var value = rider.GetCurrentValue(attribute);
            // A NaN reading is returned as it is and is never passed to the zone lookup.
            if (double.IsNaN(value))
            {
                return double.NaN;
            }

            // The zone table turns the raw heart-rate or power reading into the zone value that is
            // returned.
            return zones.GetZone(value);
        }
    }
}
