/*
 * Converts backend attributes into UI attributes and formats UI attribute values for display.
 * ToUiAttribute narrows SydenorAttribute to the five kinds the device panel can show. The three
 * format methods then turn a double into display strings through Backend.Utils.Units and
 * UnitFormatter. FormatAttributeParts returns value and unit together, FormatAttributeValue
 * returns only the value and FormatAttributeUnit returns only the unit. Speed is the only
 * attribute whose output depends on the unit system, which defaults to Metric.
 */
using System;
using Sydenor.Backend;
using Sydenor.Backend.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Unit = PeldaRia.Utils.Units.Unit;

namespace Sydenor.UI.Device
{
    public static class UiSydenorAttributeExtension
    {
        /// <summary>
        /// Any backend attribute without an explicit case becomes None, which UpdateValues uses to
        /// drop attributes it cannot display.
        /// </summary>
        public static UiSydenorAttribute ToUiAttribute(this SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.None:
                    return UiSydenorAttribute.None;
                case SydenorAttribute.HeartRate:
                    return UiSydenorAttribute.HeartRate;
                case SydenorAttribute.Cadence:
                    return UiSydenorAttribute.Cadence;
                case SydenorAttribute.Speed:
                    return UiSydenorAttribute.Speed;
                case SydenorAttribute.Power:
                    return UiSydenorAttribute.Power;
                default:
                    return UiSydenorAttribute.None;
            }
        }

        /// <summary>
        /// None yields a two-element array of nulls. WKG, Distance and any other value not listed
        /// throw ArgumentOutOfRangeException here.
        /// </summary>
        public static string[] FormatAttributeParts(this UiSydenorAttribute attribute, double value, UnitSystem unitSystem = UnitSystem.Metric)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.None:
                    return new string[2];
                case UiSydenorAttribute.HeartRate:
                    return Backend.Utils.Units.FormatHeartRateParts(value);
                case UiSydenorAttribute.Cadence:
                    return Backend.Utils.Units.FormatCadenceParts(value);
                case UiSydenorAttribute.Speed:
                    return Backend.Utils.Units.FormatSpeedParts(value, unitSystem, 1);
                case UiSydenorAttribute.Power:
                    return Backend.Utils.Units.FormatPowerParts(value);
                
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.HeartRateZone:
                    // The int cast truncates toward zero, so 3.9 is formatted as zone 3.
                    return Backend.Utils.Units.FormatZoneParts((int) value);
                case UiSydenorAttribute.Ftp:
                    return Backend.Utils.Units.FormatFtpParts(value);
                case UiSydenorAttribute.Slope:
                    return Backend.Utils.Units.FormatSlopeParts(value, false);
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }
        
        /// <summary>
        /// Unlike the parts version, this method also handles WKG and Distance; None returns null.
        /// </summary>
        public static string FormatAttributeValue(this UiSydenorAttribute attribute, double value, UnitSystem unitSystem = UnitSystem.Metric)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.None:
                    return null;
                case UiSydenorAttribute.HeartRate:
                    return Backend.Utils.Units.FormatHeartRateValue(value);
                case UiSydenorAttribute.Cadence:
                    return Backend.Utils.Units.FormatCadenceValue(value);
                case UiSydenorAttribute.Speed:
                    return Backend.Utils.Units.FormatSpeedValue(value, unitSystem);
                case UiSydenorAttribute.Power:
                    return Backend.Utils.Units.FormatPowerValue(value);
                
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.HeartRateZone:
                    return Backend.Utils.Units.FormatZone((int) value);
                case UiSydenorAttribute.Ftp:
                    return Backend.Utils.Units.FormatFtpValue(value);
                case UiSydenorAttribute.WKG:
                    return Backend.Utils.Units.FormatWkgValue(value);
                    
                case UiSydenorAttribute.Slope:
                    return Backend.Utils.Units.FormatSlope(value);
                case UiSydenorAttribute.Distance:
                    // Distance has no single-value formatter, so only the first element of its
                    // parts, the value, is used.
                    return Backend.Utils.Units.FormatDistanceParts(value, unitSystem)[0];
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }

        /// <summary>
        /// Returns only the unit. Speed shows km/h when the system is Metric and mph otherwise; FTP
        /// and slope are both percent, and zones use the dimensionless unit. WKG and Distance
        /// throw.
        /// </summary>
        public static string FormatAttributeUnit(this UiSydenorAttribute attribute, UnitSystem unitSystem = UnitSystem.Metric)
        {
            switch (attribute)
            {
                case UiSydenorAttribute.None:
                    return null;
                case UiSydenorAttribute.HeartRate:
                    return UnitFormatter.FormatUnit(Unit.BeatsPerMinute);
                case UiSydenorAttribute.Cadence:
                    return UnitFormatter.FormatUnit(Unit.RevolutionsPerMinute);
                case UiSydenorAttribute.Speed:
                    return UnitFormatter.FormatUnit(unitSystem == UnitSystem.Metric ? Unit.KilometersPerHour : Unit.MilesPerHour);
                case UiSydenorAttribute.Power:
                    return UnitFormatter.FormatUnit(Unit.Watt);
                
                case UiSydenorAttribute.PowerZone:
                case UiSydenorAttribute.HeartRateZone:
                    return UnitFormatter.FormatUnit(Unit.One);
                case UiSydenorAttribute.Ftp:
                    return UnitFormatter.FormatUnit(Unit.Percent);
                case UiSydenorAttribute.Slope:
                    return UnitFormatter.FormatUnit(Unit.Percent);
                default:
                    throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null);
            }
        }
    }
}
