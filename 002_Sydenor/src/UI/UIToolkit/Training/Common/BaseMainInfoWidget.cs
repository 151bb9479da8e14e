/*
 * Shared base for training-screen widgets that show a main indicator value, a secondary average
 * value and a bar of power zones whose widths follow how often each zone has been hit. LoadZones
 * builds one element per profile power zone and needs zoneTemplate and zoneLine assigned first.
 * UpdateZoneDistributionIncremental adds power samples to per-zone counts and recomputes
 * zoneDistribution, which UpdateZones then applies as widths while highlighting the active zone.
 * GetRiderPowerValue picks a 3-second average or the current power according to
 * currentIndicatorType, and the two value-part methods turn the chosen value into text parts or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.Main;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Common
{
    public abstract class BaseMainInfoWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        protected const string ValuePlaceholder = "-";

        protected VisualElement mainValueIcon;
        protected VisualTreeAsset zoneTemplate;
        protected VisualElement zoneLine;

        /// <summary>
        /// Each created Zone element paired with the profile zone item it was built from; a list
        /// position is the zone index also used by zoneCounts and zoneDistribution.
        /// </summary>
        private readonly List<(Zone zone, IUserZoneItem zoneItem)> zones = new();
        /// <summary>
        /// Number of positive power samples counted per zone since LoadZones last reset it.
        /// </summary>
        private int[] zoneCounts;
        /// <summary>
        /// Share of counted samples per zone, summing to 1 once any sample is counted; kept across
        /// LoadZones while its length still matches the zone count.
        /// </summary>
        protected float[] zoneDistribution;
        
        protected TrainingStatsMainIndicatorType currentIndicatorType;
        protected IUserZoneItemsContainer fallbackZones;
        /// <summary>
        /// An equal share for each zone, e.g. 5 zones give 0.2 each; null when the profile returns
        /// no power zone set.
        /// </summary>
        protected float[] fallbackZonesDistribution;

        protected readonly IRideScreenCustomizationManager customizationManager;

        protected BaseMainInfoWidget(VisualElement root) : base(root)
        {
            customizationManager = IoC.Get<IRideScreenCustomizationManager>();
        }

        protected void LoadZones()
        {
            // When GetZone returns null, the null-conditional chains leave both fallback fields
            // null instead of throwing, and the loop below then builds nothing.
            fallbackZones = IoC.Get<IUserProfileManager>().GetUserZones().GetZone(ZoneType.Power);
            fallbackZonesDistribution = fallbackZones?.Items
                ?.Select(_ => 1f / (fallbackZones?.Count ?? 1))
                ?.ToArray();

            // Both the visual children and the list are cleared before rebuilding, so repeated
            // calls do not stack duplicate zones.
            zoneLine.Clear();
            zones.Clear();
            foreach (var tab in fallbackZones?.Items ?? Array.Empty<IUserZoneItem>())
            {
                // Each zone gets a fresh clone of zoneTemplate, named and coloured from the
                // profile item's hex colour.
                var root = zoneTemplate.CloneTree();
                var zone = new Zone(root, tab.Name, ColorUtils.FromHex(tab.Color));
                zones.Add((zone, tab));

                zoneLine.Add(root);
            }

            // Прячем все зоны, кроме первой, чтобы они не занимали место
            zoneCounts = new int[zones.Count];
            // With no zones there is nothing to size; zoneDistribution is left as it was.
            if (zones.Count == 0)
            {
                return;
            }

            // The previous distribution is reused only when it has one entry per zone; otherwise
            // all weight goes to the first zone, e.g. 4 zones give [1, 0, 0, 0].
            if (zoneDistribution == null || zoneDistribution.Length != zones.Count)
            {
                zoneDistribution = new float[zones.Count];
                zoneDistribution[0] = 1;
            }

            // The first zone fills the bar while the rest start collapsed at 0% width with 2 px
            // left padding and hidden until UpdateZones shows them.
            zones[0].zone.Root.style.width = new Length(100, LengthUnit.Percent);
            zones
                .Skip(1)
                .ForEach(x =>
                {
                    x.zone.Root.style.width = new Length(0, LengthUnit.Percent);
                    x.zone.Root.style.paddingLeft = new Length(2);
                    x.zone.SetDisplay(false);
                });

            // Index 0 makes the first zone the active one.
            UpdateZones(0, zoneDistribution);
        }

        /// <summary>
        /// Counts one sample per call, only for RealRider riders with positive, non-NaN power,
        /// using the rider's own power zones; then all counts are renormalised, e.g. counts [2, 1,
        /// 1] give [0.5, 0.25, 0.25]. LoadZones must have run so zoneCounts exists, and the widths
        /// change only when UpdateZones is called.
        /// </summary>
        protected void UpdateZoneDistributionIncremental(SydenorRider rider, double powerValue)
        {
            if (rider is not RealRider realRider)
            {
                return;
            }

            if (double.IsNaN(powerValue) || powerValue <= 0)
            {
                return;
            }

            var zoneIndex = realRider.PowerZones.GetZone(powerValue);
            // The rider's zone index can fall outside the profile zone list; such a sample is not
            // counted, but the distribution is still recomputed from the existing counts.
            if (zoneIndex >= 0 && zoneIndex < zoneCounts.Length)
            {
                zoneCounts[zoneIndex]++;
            }

            var totalValid = zoneCounts.Sum();
            // Zero when no sample has landed in range; returning here avoids dividing by zero and
            // keeps the previous distribution.
            if (totalValid == 0)
            {
                return;
            }

            zoneDistribution = zoneCounts
                .Select(x => (float)x / totalValid)
                .ToArray();
        }

        /// <summary>
        /// For 3-second indicator types the moving average is tried first; when it is NaN, which is
        /// always the case for riders that are not RealRider, the current power value is used
        /// instead.
        /// </summary>
        protected double GetRiderPowerValue(SydenorRider rider)
        {
            var maybePower = double.NaN;
            if (currentIndicatorType.Is3SecAvg())
            {
                maybePower = Get3SecAvg(rider);
            }

            if (double.IsNaN(maybePower))
            {
                maybePower = rider.GetCurrentValue(SydenorAttribute.Power);
            }

            return maybePower;
        }

        private static double Get3SecAvg(SydenorRider rider)
        {
            return rider is RealRider realRider
                ? realRider.PowerBuffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan3Seconds)
                : double.NaN;
        }

        /// <summary>
        /// The power-based cases format the caller's power value, so the caller should pass the
        /// result of GetRiderPowerValue; they and the speed, heart-rate and cadence cases return
        /// null when their value is NaN.
        /// </summary>
        protected string[] GetMainIndicatorValueParts(SydenorRider rider, double power)
        {
            switch (currentIndicatorType)
            {
                case TrainingStatsMainIndicatorType.Power:
                case TrainingStatsMainIndicatorType.Power3SecAvg:
                    if (!double.IsNaN(power))
                    {
                        return new[] { $"{power:0}", "W" };
                    }

                    return null;
                // Power divided by rider weight with one decimal, e.g. 250 W at 75 kg gives "3.3".
                case TrainingStatsMainIndicatorType.PowerPerWeight:
                case TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg:
                    if (!double.IsNaN(power))
                    {
                        return new[] { $"{power / rider.Weight:F1}", "W/KG" };
                    }

                    return null;
                // Percentage of the rider's FTP, e.g. 250 W with FTP 200 gives "125".
                case TrainingStatsMainIndicatorType.Ftp:
                case TrainingStatsMainIndicatorType.Ftp3SecAvg:
                    if (!double.IsNaN(power))
                    {
                        return new[] { $"{power / rider.Ftp * 100:0}", "%" };
                    }

                    return null;
                case TrainingStatsMainIndicatorType.Speed:
                    var maybeSpeedValue = rider.GetCurrentValue(SydenorAttribute.Speed);
                    if (!double.IsNaN(maybeSpeedValue))
                    {
                        return Units.FormatSpeedParts(maybeSpeedValue, UnitSystem, 1);
                    }

                    return null;
                case TrainingStatsMainIndicatorType.HeartRate:
                    var maybeHeartRateValue = rider.GetCurrentValue(SydenorAttribute.HeartRate);
                    if (!double.IsNaN(maybeHeartRateValue))
                    {
                        return Units.FormatHeartRateParts(maybeHeartRateValue);
                    }

                    return null;
                case TrainingStatsMainIndicatorType.Cadence:
                    var maybeCadenceValue = rider.GetCurrentValue(SydenorAttribute.Cadence);
                    if (!double.IsNaN(maybeCadenceValue))
                    {
                        return Units.FormatCadenceParts(maybeCadenceValue);
                    }

                    return null;
                case TrainingStatsMainIndicatorType.Calories:
                    // The cumulative totals never return null: riders of other types and NaN
                    // values show 0.
                    var maybeCaloriesValue = (rider as RealRider)?.BurnedKCal ?? 0;
                    if (double.IsNaN(maybeCaloriesValue))
                    {
                        maybeCaloriesValue = 0;
                    }

                    return Units.FormatCaloriesParts(maybeCaloriesValue);
                case TrainingStatsMainIndicatorType.KJ:
                    var maybeEnergyValue = (rider as RealRider)?.Work ?? 0;
                    if (double.IsNaN(maybeEnergyValue))
                    {
                        maybeEnergyValue = 0;
                    }

                    return Units.FormatEnergyParts(maybeEnergyValue);
                case TrainingStatsMainIndicatorType.Distance:
                    var maybeDistanceValue = (rider as RealRider)?.Distance ?? 0;
                    if (double.IsNaN(maybeDistanceValue))
                    {
                        maybeDistanceValue = 0;
                    }

                    return Units.FormatDistanceParts(maybeDistanceValue, UnitSystem);
                case TrainingStatsMainIndicatorType.Elevation:
                    // Only RouteRider riders carry a climb value; all others show 0.
                    var maybeElevationValue = (rider as RouteRider)?.Climb ?? 0;
                    if (double.IsNaN(maybeElevationValue))
                    {
                        maybeElevationValue = 0;
                    }

                    return Units.FormatClimbParts(maybeElevationValue, UnitSystem);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Session averages from the rider's sample buffers, available only for RealRider riders;
        /// any other rider gets null.
        /// </summary>
        protected string[] GetSecondaryIndicatorValueParts(SydenorRider rider)
        {
            if (rider is not RealRider realRider)
            {
                return null;
            }

            switch (currentIndicatorType)
            {
                case TrainingStatsMainIndicatorType.Power:
                case TrainingStatsMainIndicatorType.Power3SecAvg:
                    var maybePower = realRider.PowerBuffer.Average;
                    if (!double.IsNaN(maybePower))
                    {
                        return new[] { $"{maybePower:0}", "W" };
                    }

                    return null;
                case TrainingStatsMainIndicatorType.PowerPerWeight:
                case TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg:
                    // The W/kg and FTP averages are derived from the same power buffer average as
                    // the plain power case, e.g. an average of 180 W at 72 kg gives "2.5".
                    var maybePowerPerWeight = realRider.PowerBuffer.Average / rider.Weight;
                    if (!double.IsNaN(maybePowerPerWeight))
                    {
                        return new[] { $"{maybePowerPerWeight:F1}", "W/KG" };
                    }

                    return null;
                case TrainingStatsMainIndicatorType.Ftp:
                case TrainingStatsMainIndicatorType.Ftp3SecAvg:
                    var maybeFtp = realRider.PowerBuffer.Average / rider.Ftp * 100;
                    if (!double.IsNaN(maybeFtp))
                    {
                        return new[] { $"{maybeFtp:0}", "%" };
                    }

                    return null;
                case TrainingStatsMainIndicatorType.Speed:
                    // A missing sample buffer is treated as NaN, which gives null.
                    var speedAvg = realRider.GetSamplesBuffer(SydenorAttribute.Speed)?.Average ?? double.NaN;
                    if (!double.IsNaN(speedAvg))
                    {
                        return Units.FormatSpeedParts(speedAvg, UnitSystem, 1);
                    }

                    return null;
                case TrainingStatsMainIndicatorType.HeartRate:
                    var heartRateAvg = realRider.GetSamplesBuffer(SydenorAttribute.HeartRate)?.Average ?? double.NaN;
                    if (!double.IsNaN(heartRateAvg))
                    {
                        return Units.FormatHeartRateParts(heartRateAvg);
                    }

                    return null;
                case TrainingStatsMainIndicatorType.Cadence:
                    var cadenceAvg = realRider.GetSamplesBuffer(SydenorAttribute.Cadence)?.Average ?? double.NaN;
                    if (!double.IsNaN(cadenceAvg))
                    {
                        return Units.FormatCadenceParts(cadenceAvg);
                    }

                    return null;
                // Cumulative indicators have no average and return two empty strings rather than
                // null.
                case TrainingStatsMainIndicatorType.Calories:
                case TrainingStatsMainIndicatorType.KJ:
                case TrainingStatsMainIndicatorType.Distance:
                case TrainingStatsMainIndicatorType.Elevation:
                    return new[] { string.Empty, string.Empty };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Does nothing for an out-of-range index; normalizedDistribution needs at least one entry
        /// per zone. The icon takes the active zone's colour only for indicator types with a
        /// coloured icon.
        /// </summary>
        protected void UpdateZones(int index, float[] normalizedDistribution)
        {
            if (zones.Count == 0 || index < 0 || index >= zones.Count)
            {
                return;
            }

            mainValueIcon.style.unityBackgroundImageTintColor =
                currentIndicatorType.HasColoredIcon() ? ColorUtils.FromHex(zones[index].zoneItem.Color) : Color.white;

            // Widths follow the distribution while minimum widths keep the active zone readable at
            // 28 and others at 2. A zone is shown when it has a share, is first, or is active,
            // e.g. [0.6, 0.4, 0, 0] with index 2 shows zones 0–2, zone 2 at 0% but 28 wide.
            for (var i = 0; i < zones.Count; i++)
            {
                zones[i].zone.CurrentActive = i == index;
                zones[i].zone.Root.style.minWidth = new Length(i == index ? 28 : 2);
                zones[i].zone.Root.style.width = new Length(normalizedDistribution[i] * 100, LengthUnit.Percent);
                zones[i].zone.SetDisplay(normalizedDistribution[i] > 0 || i == 0 || i == index);
            }
        }
    }
}
