/*
 * Builds, fills and names the stat tiles of a training widget from one serialized list of UI
 * templates keyed by indicator type. CreateIndicator either clones a template or wraps an existing
 * element into an Indicator, which holds the Value and Unit labels and a per-type update throttle.
 * UpdateIndicator switches on the tile's type, reads a figure from the rider and hands it with a
 * formatter to UpdateIndicatorCommon, which writes the labels and shows a dash for NaN.
 * UpdateMockIndicator feeds the same routine fixed sample figures and skips the throttle. Static
 * helpers give names, sample strings and update intervals for both indicator enums, and Awake logs
 * each enum value that has no template or no category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Device;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Main.Indicators;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Main
{
    /// <summary>
    /// Holds the template table and the per-type fetch and format rules; the static helpers can be
    /// used without an instance, but creating and updating tiles needs the serialized templates and
    /// the instance log.
    /// </summary>
    public class MainWidgetIndicators : MonoBehaviourWithLog
    {
        /// <summary>
        /// Wrapped around the upper-cased unit of maximum tiles, so a unit "bpm" is shown as "MAX
        /// (BPM)".
        /// </summary>
        private const string MaxPattern = "MAX ({0})";
        /// <summary>
        /// Same role for average tiles: "rpm" becomes "AVG (RPM)" once UpdateIndicatorCommon
        /// upper-cases it.
        /// </summary>
        private const string AvgPattern = "AVG ({0})";
        /// <summary>
        /// Shown in the Value label whenever the fetched figure is NaN, and returned by the
        /// main-indicator mock helpers for unmatched types.
        /// </summary>
        private const string MainIndicatorValuePlaceholder = "-";
        
        #region Serialized Fields
        
        /// <summary>
        /// The default value has one entry per TrainingStatsIndicatorType with Type set and Asset
        /// left null, so a freshly added component lists every type and the assets only need to be
        /// assigned. Enum.GetValues returns an array of the enum type, so the "as" cast succeeds
        /// and the empty-array fallback is only a guard.
        /// </summary>
        [SerializeField]
        protected IndicatorTemplate[] templates =
            (Enum.GetValues(typeof(TrainingStatsIndicatorType)) as TrainingStatsIndicatorType[]
             ?? Array.Empty<TrainingStatsIndicatorType>())
                .Select(x => new IndicatorTemplate { Type = x })
                .ToArray();
        
        #endregion
        
        #region Public Properties

        /// <summary>
        /// Groups indicator types into titled sections; the array order is the order within each
        /// section. A new list is built and the titles are looked up through I18n on every get, so
        /// callers receive the current language and can change the result without touching other
        /// callers.
        /// </summary>
        public List<(string title, TrainingStatsIndicatorType[] indicators)> IndicatorsByCategory
        {
            get
            {
                // Five sections are added in a fixed order: ride, training, average, max and lap.
                var result = new List<(string title, TrainingStatsIndicatorType[] indicators)>();

                result.Add((
                    I18n.Get("IndicatorCategoryRide"),
                    new[]
                    {
                        TrainingStatsIndicatorType.Speed,
                        TrainingStatsIndicatorType.HeartRate,
                        TrainingStatsIndicatorType.Cadence,
                        TrainingStatsIndicatorType.BurnedKcal,
                        TrainingStatsIndicatorType.Energy,
                        TrainingStatsIndicatorType.Distance,
                        TrainingStatsIndicatorType.Climb,
                        TrainingStatsIndicatorType.Grade,
                        TrainingStatsIndicatorType.AdvancedGrade,
                    }
                ));

                result.Add((
                    I18n.Get("IndicatorCategoryTraining"),
                    new[]
                    {
                        TrainingStatsIndicatorType.Power,
                        TrainingStatsIndicatorType.PowerPerWeight,
                        TrainingStatsIndicatorType.Power3SecAvg,
                        TrainingStatsIndicatorType.Power10SecAvg,
                        TrainingStatsIndicatorType.NormalizedPower,
                        TrainingStatsIndicatorType.Tss,
                        TrainingStatsIndicatorType.Ftp,
                    }
                ));

                result.Add((
                    I18n.Get("IndicatorCategoryAverage"),
                    new[]
                    {
                        TrainingStatsIndicatorType.SpeedAvg,
                        TrainingStatsIndicatorType.HeartRateAvg,
                        TrainingStatsIndicatorType.CadenceAvg,
                        TrainingStatsIndicatorType.PowerAvg,
                        TrainingStatsIndicatorType.PowerPerWeightAvg
                    }
                ));

                result.Add((
                    I18n.Get("IndicatorCategoryMax"),
                    new[]
                    {
                        TrainingStatsIndicatorType.SpeedMax,
                        TrainingStatsIndicatorType.HeartRateMax,
                        TrainingStatsIndicatorType.CadenceMax,
                        TrainingStatsIndicatorType.PowerMax,
                        TrainingStatsIndicatorType.PowerPerWeightMax
                    }
                ));

                result.Add((
                    I18n.Get("IndicatorCategoryLap"),
                    new[]
                    {
                        TrainingStatsIndicatorType.LapTime,
                        TrainingStatsIndicatorType.LapSpeedAvg,
                        TrainingStatsIndicatorType.LapHeartRateAvg,
                        TrainingStatsIndicatorType.LapPowerAvg,
                        TrainingStatsIndicatorType.LapCadenceAvg,
                    }
                ));

                return result;
            }
        }
        
        #endregion
        
        #region Unity Event Functions

        /// <summary>
        /// Only checks the configuration and changes nothing; at startup it reports each indicator
        /// type that CreateIndicator could not build or that would not appear in any category.
        /// </summary>
        private void Awake()
        {
            // Enum.GetValues returns an array of the enum type, so the fallback only guards the
            // cast.
            var indicatorTypes = Enum.GetValues(typeof(TrainingStatsIndicatorType)) as TrainingStatsIndicatorType[]
                                 ?? Array.Empty<TrainingStatsIndicatorType>();
            
            // Flattens all categories into one array so that membership in any section can be
            // tested with a single scan.
            var indicatorControllerTypes = IndicatorsByCategory
                .SelectMany(x => x.indicators)
                .ToArray();
            
            foreach (var indicatorType in indicatorTypes)
            {
                // A type counts as covered if any template entry has it, even one whose Asset is
                // still null; a null asset is only reported later, when CreateIndicator runs.
                if (templates.All(x => x.Type != indicatorType))
                {
                    log.Error("No main widget indicator template specified for {Type}!", indicatorType);
                }
                
                if (indicatorControllerTypes.All(x => x != indicatorType))
                {
                    log.Error("Main widget indicator of {Type} is in no category!", indicatorType);
                }
            }
        }
        
        #endregion
        
        #region Public Methods

        /// <summary>
        /// Clones the template assigned to the type and wraps the clone; returns null after logging
        /// when no usable template exists, so callers must handle a null result.
        /// </summary>
        public Indicator CreateIndicator(TrainingStatsIndicatorType type)
        {
            // IndicatorTemplate is a struct, so a missing entry yields the default value with a
            // null Asset; the single null check below therefore covers both a missing entry and an
            // entry with no asset assigned.
            var uiTemplate = templates.FirstOrDefault(x => x.Type == type);

            if (uiTemplate.Asset == null)
            {
                log.Error("Main widget indicator template {Type} not found.", type);
                return null;
            }
            
            var clone = uiTemplate.Asset.CloneTree();
            // The "G" format gives the enum member's name, so a Speed tile is named
            // "Indicator-Speed".
            clone.name = $"Indicator-{type:G}";

            // Both grade-profile types get the subclass, which also builds the climb profile and
            // is not throttled; every other type is throttled at the interval chosen by
            // GetIndicatorUpdateFrequency.
            if (type == TrainingStatsIndicatorType.AdvancedGrade || type == TrainingStatsIndicatorType.AdvancedGradeFocus)
            {
                return new AdvancedGradeIndicator(clone, type);
            }

            return new Indicator(clone, type, GetIndicatorUpdateFrequency(type));
        }
        
        /// <summary>
        /// Wraps an element that already exists in the tree instead of cloning a template, so no
        /// template lookup or null result happens here; the root must already contain the named
        /// children Indicator looks up.
        /// </summary>
        public Indicator CreateIndicator(VisualElement root, TrainingStatsIndicatorType type)
        {
            if (type == TrainingStatsIndicatorType.AdvancedGrade || type == TrainingStatsIndicatorType.AdvancedGradeFocus)
            {
                return new AdvancedGradeIndicator(root, type);
            }

            return new Indicator(root, type, GetIndicatorUpdateFrequency(type));
        }
        
        /// <summary>
        /// Reads the figure for the tile's type from the rider and writes it through the shared
        /// formatter path. A null rider, or a rider that is not the subtype a case needs, gives NaN
        /// and so the dash placeholder. Any exception from fetching or formatting is caught and
        /// logged with the type, so it does not reach the caller.
        /// </summary>
        public void UpdateIndicator(Indicator item, SydenorRider rider, UnitSystem unitSystem)
        {
            try
            {
                // Several cases need members that only RealRider has; this cast is null for other
                // rider kinds, and those cases then show the dash.
                var realRider = rider as RealRider;

                switch (item.Type)
                {
                    case TrainingStatsIndicatorType.Speed:
                    {
                        UpdateIndicator(item, () => rider?.GetCurrentValue(SydenorAttribute.Speed) ?? double.NaN,
                            value => Units.FormatSpeedParts(value, unitSystem));
                        break;
                    }
                    case TrainingStatsIndicatorType.HeartRate:
                    {
                        // The heart rate is read once, before the throttled update, so the number
                        // and the zone badge below are based on the same reading.
                        var value = rider?.GetCurrentValue(SydenorAttribute.HeartRate) ?? double.NaN;
                        
                        UpdateIndicator(item, () => value, Units.FormatHeartRateParts);
                        
                        // The zone badge is updated on every call, outside the throttle, and only
                        // for a RealRider, because the zone table comes from its HrZones.
                        if (realRider != null)
                        {
                            var zoneLabel = item.Root.Q<Label>("Zone");
                            
                            // GetZone maps the reading to an index into the zone list; that zone's
                            // hex color and name drive the badge.
                            var zoneItem = realRider.HrZones.Items[realRider.HrZones.GetZone(value)];
                            var zoneColor = ColorUtils.FromHex(zoneItem.Color);
                        
                            zoneLabel.style.backgroundColor = zoneColor;
                            // Text color follows background brightness: a bright zone color gets
                            // the dark text color, a dark one gets white, so the name stays
                            // readable.
                            zoneLabel.style.color = ColorUtils.IsBright(zoneColor) ? zoneColorDark : zoneColorLight;
                            zoneLabel.text = zoneItem.Name;
                            // With no reading the badge is hidden rather than cleared; its color
                            // and text remain from the lookup above.
                            zoneLabel.visible = !double.IsNaN(value);
                        }
                        
                        break;
                    }
                    case TrainingStatsIndicatorType.Cadence:
                    {
                        UpdateIndicator(item, () => rider?.GetCurrentValue(SydenorAttribute.Cadence) ?? double.NaN,
                            Units.FormatCadenceParts);
                        break;
                    }
                    case TrainingStatsIndicatorType.BurnedKcal:
                    {
                        UpdateIndicator(item, () => realRider?.BurnedKCal ?? double.NaN,
                            Units.FormatCaloriesParts);
                        break;
                    }
                    case TrainingStatsIndicatorType.Energy:
                    {
                        UpdateIndicator(item, () => realRider?.Work ?? double.NaN,
                            Units.FormatEnergyParts);
                        break;
                    }
                    case TrainingStatsIndicatorType.Distance:
                    {
                        // Uses the local distance formatter, which changes the formatting between
                        // 100,000 and 1,000,000 meters.
                        UpdateIndicator(item, () => realRider?.Distance ?? double.NaN,
                            value => FormatDistanceParts(value, unitSystem));
                        break;
                    }
                    case TrainingStatsIndicatorType.Climb:
                    {
                        // Climb, like grade, comes only from a BaseRouteRider; other riders show
                        // the dash.
                        UpdateIndicator(item, () => ((rider as BaseRouteRider)?.Climb ?? double.NaN),
                            value => Units.FormatClimbParts(value, unitSystem));
                        break;
                    }
                    case TrainingStatsIndicatorType.Grade:
                    case TrainingStatsIndicatorType.AdvancedGrade:
                    case TrainingStatsIndicatorType.AdvancedGradeFocus:
                    {
                        // Slope is turned into a percentage: a slope of 0.05 becomes 5. A null
                        // route rider makes the nullable product null, and the ?? turns it into
                        // NaN. All three grade types show the same figure; the grade-profile tile
                        // also draws its profile separately.
                        UpdateIndicator(item, () => (rider as BaseRouteRider)?.Slope * 100f ?? double.NaN,
                            value => Units.FormatSlopeParts(value, true));
                        break;
                    }
                    case TrainingStatsIndicatorType.Power:
                    {
                        UpdateIndicator(item, () => rider?.GetCurrentValue(SydenorAttribute.Power) ?? double.NaN,
                            Units.FormatPowerParts);
                        break;
                    }
                    case TrainingStatsIndicatorType.PowerPerWeight:
                    {
                        // Power divided by rider weight: 300 power at weight 75 gives 4.
                        UpdateIndicator(item,
                            () => rider != null ? rider.GetCurrentValue(SydenorAttribute.Power) / rider.Weight : double.NaN,
                            Units.FormatWkgParts);
                        break;
                    }
                    case TrainingStatsIndicatorType.Power3SecAvg:
                    {
                        UpdateIndicator(item,
                            () => realRider?.PowerBuffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan3Seconds) ??
                                  double.NaN,
                            Units.FormatPowerParts);
                        break;
                    }
                    case TrainingStatsIndicatorType.Power10SecAvg:
                    {
                        UpdateIndicator(item,
                            () => realRider?.PowerBuffer.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan10Seconds) ??
                                  double.NaN,
                            Units.FormatPowerParts);
                        break;
                    }
                    case TrainingStatsIndicatorType.NormalizedPower:
                    {
                        UpdateIndicator(item, () => realRider?.NormalizedPower ?? double.NaN,
                            Units.FormatPowerParts);
                        break;
                    }
                    case TrainingStatsIndicatorType.Tss:
                    {
                        UpdateIndicator(item, () => realRider?.TrainingStressScore ?? double.NaN,
                            Units.TssFormatter.FormatParts);
                        break;
                    }
                    case TrainingStatsIndicatorType.Ftp:
                    {
                        // The current power as a percentage of the rider's FTP: 200 power with an
                        // FTP of 250 gives 80.
                        UpdateIndicator(item,
                            () => rider != null ? rider.GetCurrentValue(SydenorAttribute.Power) / rider.Ftp * 100 : double.NaN,
                            Units.FormatFtpParts);
                        // Set after the shared routine, and also when the throttle skips the
                        // update, so this fixed label replaces any unit the formatter produced and
                        // the null unit written for NaN.
                        item.Unit.text = "FTP (%)";
                        break;
                    }
                    case TrainingStatsIndicatorType.SpeedAvg:
                    {
                        UpdateIndicator(item,
                            () => realRider?.GetSamplesBuffer(SydenorAttribute.Speed)?.Average ?? double.NaN,
                            value => Units.FormatSpeedParts(value, unitSystem),
                            AvgPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.HeartRateAvg:
                    {
                        UpdateIndicator(item,
                            () => realRider?.GetSamplesBuffer(SydenorAttribute.HeartRate)?.Average ?? double.NaN,
                            Units.FormatHeartRateParts,
                            AvgPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.CadenceAvg:
                    {
                        UpdateIndicator(item,
                            () => realRider?.GetSamplesBuffer(SydenorAttribute.Cadence)?.Average ?? double.NaN,
                            Units.FormatCadenceParts,
                            AvgPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.PowerAvg:
                    {
                        UpdateIndicator(item,
                            () => realRider?.GetSamplesBuffer(SydenorAttribute.Power)?.Average ?? double.NaN,
                            Units.FormatPowerParts,
                            AvgPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.PowerPerWeightAvg:
                    {
                        UpdateIndicator(item,
                            () => realRider?.GetSamplesBuffer(SydenorAttribute.Power)?.Average / rider?.Weight ?? double.NaN,
                            Units.FormatWkgParts,
                            AvgPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.SpeedMax:
                    {
                        UpdateIndicator(item,
                            () => realRider?.GetSamplesBuffer(SydenorAttribute.Speed)?.Maximum ?? double.NaN,
                            value => Units.FormatSpeedParts(value, unitSystem),
                            MaxPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.HeartRateMax:
                    {
                        UpdateIndicator(item,
                            () => realRider?.GetSamplesBuffer(SydenorAttribute.HeartRate)?.Maximum ?? double.NaN,
                            Units.FormatHeartRateParts,
                            MaxPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.CadenceMax:
                    {
                        UpdateIndicator(item,
                            () => realRider?.GetSamplesBuffer(SydenorAttribute.Cadence)?.Maximum ?? double.NaN,
                            Units.FormatCadenceParts,
                            MaxPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.PowerMax:
                    {
                        UpdateIndicator(item,
                            () => realRider?.GetSamplesBuffer(SydenorAttribute.Power)?.Maximum ?? double.NaN,
                            Units.FormatPowerParts,
                            MaxPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.PowerPerWeightMax:
                    {
                        UpdateIndicator(item,
                            () => realRider?.GetSamplesBuffer(SydenorAttribute.Power)?.Maximum / rider?.Weight ?? double.NaN,
                            Units.FormatWkgParts,
                            MaxPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.LapTime:
                    {
                        UpdateIndicator(item,
                            () =>
                            {
                                if (realRider == null)
                                {
                                    return double.NaN;
                                }
                            
                                // With no finished laps the offset is 0, so the lap time equals
                                // the whole training time; with a last lap ending at 1800 and a
                                // training time of 1900 the result is 100.
                                var offset = realRider.Laps.Count < 1
                                    ? 0
                                    : realRider.Laps.Last().EndOffsetMovingTime;
                            
                                return realRider.TrainingTime - offset;
                            },
                            value => new[] { TimeFormatter.Format(value, TimeFormat.Style16), I18n.Get("TrainingIndicatorTypeLapTime") });
                        break;
                    }
                    case TrainingStatsIndicatorType.LapSpeedAvg:
                    {
                        UpdateIndicator(item,
                            () => GetLapAverage(realRider, SydenorAttribute.Speed),
                            value => Units.FormatSpeedParts(value, unitSystem),
                            AvgPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.LapHeartRateAvg:
                    {
                        UpdateIndicator(item,
                            () => GetLapAverage(realRider, SydenorAttribute.HeartRate),
                            Units.FormatHeartRateParts,
                            AvgPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.LapPowerAvg:
                    {
                        UpdateIndicator(item,
                            () => GetLapAverage(realRider, SydenorAttribute.Power),
                            Units.FormatPowerParts,
                            AvgPattern);
                        break;
                    }
                    case TrainingStatsIndicatorType.LapCadenceAvg:
                    {
                        UpdateIndicator(item,
                            () => GetLapAverage(realRider, SydenorAttribute.Cadence),
                            Units.FormatCadenceParts,
                            AvgPattern);
                        break;
                    }
                    default:
                        log.Error("Main widget indicator of type {Type} has no update function.", item);
                        break;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Failed to update the indicator [Type: {Type}, Message: {Message}]",
                    item.Type, ex.Message);
            }
        }
        
        /// <summary>
        /// Fills a tile with fixed sample figures so it can be shown without a ride, through the
        /// same formatting path as live updates but without the throttle and without any rider.
        /// </summary>
        public void UpdateMockIndicator(Indicator item, UnitSystem unitSystem)
        {
            switch (item.Type)
            {
                case TrainingStatsIndicatorType.Speed:
                {
                    // The sample figures are raw inputs to the same formatters as live data, so
                    // their displayed form depends on the formatters and the unit system.
                    UpdateMockIndicator(item, 5.74, value => Units.FormatSpeedParts(value, unitSystem));
                    break;
                }
                case TrainingStatsIndicatorType.HeartRate:
                {
                    UpdateMockIndicator(item, 140, Units.FormatHeartRateParts);
                    break;
                }
                case TrainingStatsIndicatorType.Cadence:
                {
                    UpdateMockIndicator(item, 103, Units.FormatCadenceParts);
                    break;
                }
                case TrainingStatsIndicatorType.BurnedKcal:
                {
                    UpdateMockIndicator(item, 839, Units.FormatCaloriesParts);
                    break;
                }
                case TrainingStatsIndicatorType.Energy:
                {
                    UpdateMockIndicator(item, 516000, Units.FormatEnergyParts);
                    break;
                }
                case TrainingStatsIndicatorType.Distance:
                {
                    // Here the library distance formatter is called directly, without the local
                    // range rule used for live distance.
                    UpdateMockIndicator(item, 5470, value => Units.FormatDistanceParts(value, unitSystem));
                    break;
                }
                case TrainingStatsIndicatorType.Climb:
                {
                    UpdateMockIndicator(item, 141, value => Units.FormatClimbParts(value, unitSystem));
                    break;
                }
                case TrainingStatsIndicatorType.Grade:
                {
                    UpdateMockIndicator(item, 8.2, value => Units.FormatSlopeParts(value));
                    break;
                }
                case TrainingStatsIndicatorType.AdvancedGrade:
                case TrainingStatsIndicatorType.AdvancedGradeFocus:
                {
                    UpdateMockIndicator(item, 8.2, value => Units.FormatSlopeParts(value));
                    (item as AdvancedGradeIndicator)?.Grade.MockInit();
                    break;
                }
                case TrainingStatsIndicatorType.Power:
                {
                    UpdateMockIndicator(item, 150, Units.FormatPowerParts);
                    break;
                }
                case TrainingStatsIndicatorType.PowerPerWeight:
                {
                    UpdateMockIndicator(item, 3.9, Units.FormatWkgParts);
                    break;
                }
                case TrainingStatsIndicatorType.Power3SecAvg:
                {
                    UpdateMockIndicator(item, 150, Units.FormatPowerParts);
                    break;
                }
                case TrainingStatsIndicatorType.Power10SecAvg:
                {
                    UpdateMockIndicator(item, 156, Units.FormatPowerParts);
                    break;
                }
                case TrainingStatsIndicatorType.NormalizedPower:
                {
                    UpdateMockIndicator(item, 205, Units.FormatPowerParts);
                    break;
                }
                case TrainingStatsIndicatorType.Tss:
                {
                    UpdateMockIndicator(item, 32, Units.TssFormatter.FormatParts);
                    break;
                }
                case TrainingStatsIndicatorType.Ftp:
                {
                    // The "FTP ({0})" unit wrapper is overwritten by the fixed label on the next
                    // line, so the shown unit is "FTP (%)".
                    UpdateMockIndicator(item, 103, Units.FormatFtpParts, "FTP ({0})");
                    item.Unit.text = "FTP (%)";
                    break;
                }
                case TrainingStatsIndicatorType.SpeedAvg:
                {
                    UpdateMockIndicator(item, 6.19f, value => Units.FormatSpeedParts(value, unitSystem), AvgPattern);
                    break;
                }
                case TrainingStatsIndicatorType.HeartRateAvg:
                {
                    UpdateMockIndicator(item, 131, Units.FormatHeartRateParts, AvgPattern);
                    break;
                }
                case TrainingStatsIndicatorType.CadenceAvg:
                {
                    UpdateMockIndicator(item, 97, Units.FormatCadenceParts, AvgPattern);
                    break;
                }
                case TrainingStatsIndicatorType.PowerAvg:
                {
                    UpdateMockIndicator(item, 160, Units.FormatPowerParts, AvgPattern);
                    break;
                }
                case TrainingStatsIndicatorType.PowerPerWeightAvg:
                {
                    UpdateMockIndicator(item, 2.7, Units.FormatWkgParts, AvgPattern);
                    break;
                }
                case TrainingStatsIndicatorType.SpeedMax:
                {
                    UpdateMockIndicator(item, 24.5, value => Units.FormatSpeedParts(value, unitSystem), MaxPattern);
                    break;
                }
                case TrainingStatsIndicatorType.HeartRateMax:
                {
                    UpdateMockIndicator(item, 178, Units.FormatHeartRateParts, MaxPattern);
                    break;
                }
                case TrainingStatsIndicatorType.CadenceMax:
                {
                    UpdateMockIndicator(item, 99, Units.FormatCadenceParts, MaxPattern);
                    break;
                }
                case TrainingStatsIndicatorType.PowerMax:
                {
                    UpdateMockIndicator(item, 254, Units.FormatPowerParts, MaxPattern);
                    break;
                }
                case TrainingStatsIndicatorType.PowerPerWeightMax:
                {
                    UpdateMockIndicator(item, 3.9, Units.FormatWkgParts, MaxPattern);
                    break;
                }
                case TrainingStatsIndicatorType.LapTime:
                {
                    UpdateMockIndicator(item, 1800,
                        v => new[] { TimeFormatter.Format(v, TimeFormat.Style16) });
                    break;
                }
                case TrainingStatsIndicatorType.LapSpeedAvg:
                {
                    UpdateMockIndicator(item, 19.7, v => Units.FormatSpeedParts(v, unitSystem), AvgPattern);
                    break;
                }
                case TrainingStatsIndicatorType.LapHeartRateAvg:
                {
                    UpdateMockIndicator(item, 147, Units.FormatHeartRateParts, AvgPattern);
                    break;
                }
                case TrainingStatsIndicatorType.LapPowerAvg:
                {
                    UpdateMockIndicator(item, 201, Units.FormatPowerParts, AvgPattern);
                    break;
                }
                case TrainingStatsIndicatorType.LapCadenceAvg:
                {
                    UpdateMockIndicator(item, 82, Units.FormatCadenceParts, AvgPattern);
                    break;
                }
                default:
                    log.Error("Main widget indicator of type {Type} has no mock update function.", item.Type);
                    // Unknown types get a fixed dashed value and an empty unit so the tile still
                    // renders.
                    item.Value.text = "---";
                    item.Unit.text = null;
                    break;
            }
        }

        /// <summary>
        /// Gives a single sample string for a main-widget indicator, upper-cased as a whole, so
        /// unit text in the formatter output also appears in upper case; types without a case get
        /// the dash placeholder.
        /// </summary>
        public static string GetMainIndicatorMockValue(TrainingStatsMainIndicatorType type, UnitSystem unitSystem)
        {
            switch (type)
            {
                // Each 3-second-average main type shares its base type's sample figure.
                case TrainingStatsMainIndicatorType.Power:
                case TrainingStatsMainIndicatorType.Power3SecAvg:
                    return Units.FormatPower(150).ToUpper();
                case TrainingStatsMainIndicatorType.PowerPerWeight:
                case TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg:
                    return Units.FormatWkg(3.9).ToUpper();
                case TrainingStatsMainIndicatorType.Ftp:
                case TrainingStatsMainIndicatorType.Ftp3SecAvg:
                    return Units.FormatFtp(103).ToUpper();
                case TrainingStatsMainIndicatorType.Speed:
                    return Units.FormatSpeed(5.74, unitSystem).ToUpper();
                case TrainingStatsMainIndicatorType.HeartRate:
                    return Units.FormatHeartRate(140).ToUpper();
                case TrainingStatsMainIndicatorType.Cadence:
                    return Units.FormatCadence(103).ToUpper();
                case TrainingStatsMainIndicatorType.Calories:
                    return Units.FormatCalories(839).ToUpper();
                case TrainingStatsMainIndicatorType.KJ:
                    return Units.FormatEnergy(516000).ToUpper();
                case TrainingStatsMainIndicatorType.Distance:
                    return Units.FormatDistance(5470, unitSystem).ToUpper();
                case TrainingStatsMainIndicatorType.Elevation:
                    return Units.FormatClimb(141, unitSystem).ToUpper();
                default:
                    return MainIndicatorValuePlaceholder;
            }
        }

        /// <summary>
        /// Gives the sample average shown next to a main indicator. Most are fixed strings; speed
        /// is formatted so it follows the unit system, keeping only the value part. Calories, KJ,
        /// Distance and Elevation return empty strings, and unmatched types return the dash.
        /// </summary>
        public static string GetMainIndicatorAvgMockValue(TrainingStatsMainIndicatorType type, UnitSystem unitSystem)
        {
            switch (type)
            {
                case TrainingStatsMainIndicatorType.Power:
                    return "160";
                case TrainingStatsMainIndicatorType.Power3SecAvg:
                    return "160";
                case TrainingStatsMainIndicatorType.PowerPerWeight:
                    return "2.7";
                case TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg:
                    return "2.7";
                case TrainingStatsMainIndicatorType.Ftp:
                    return "98";
                case TrainingStatsMainIndicatorType.Ftp3SecAvg:
                    return "98";
                case TrainingStatsMainIndicatorType.Speed:
                    return Units.FormatSpeedParts(6.19f, unitSystem)[0];
                case TrainingStatsMainIndicatorType.HeartRate:
                    return "131";
                case TrainingStatsMainIndicatorType.Cadence:
                    return "97";
                case TrainingStatsMainIndicatorType.Calories:
                    return string.Empty;
                case TrainingStatsMainIndicatorType.KJ:
                    return string.Empty;
                case TrainingStatsMainIndicatorType.Distance:
                    return string.Empty;
                case TrainingStatsMainIndicatorType.Elevation:
                    return string.Empty;
                default:
                    return MainIndicatorValuePlaceholder;
            }
        }
        
        /// <summary>
        /// Localized display name for a main-widget indicator; each 3-second-average type uses its
        /// base type's name, and unmatched types give an empty string.
        /// </summary>
        public static string GetMainIndicatorName(TrainingStatsMainIndicatorType type)
        {
            switch (type)
            {
                case TrainingStatsMainIndicatorType.Power:
                case TrainingStatsMainIndicatorType.Power3SecAvg:
                    return I18n.Get("MainWidgetIndicatorTypeAbsolutePower");
                case TrainingStatsMainIndicatorType.PowerPerWeight:
                case TrainingStatsMainIndicatorType.PowerPerWeight3SecAvg:
                    return I18n.Get("MainWidgetIndicatorTypeWeightedPower");
                case TrainingStatsMainIndicatorType.Ftp:
                case TrainingStatsMainIndicatorType.Ftp3SecAvg:
                    return I18n.Get("MainWidgetIndicatorTypeFTP");
                case TrainingStatsMainIndicatorType.Speed:
                    return I18n.Get("MainWidgetIndicatorTypeSpeed");
                case TrainingStatsMainIndicatorType.HeartRate:
                    return I18n.Get("MainWidgetIndicatorTypeHR");
                case TrainingStatsMainIndicatorType.Cadence:
                    return I18n.Get("MainWidgetIndicatorTypeCadence");
                case TrainingStatsMainIndicatorType.Calories:
                    return I18n.Get("MainWidgetIndicatorTypeCalories");
                case TrainingStatsMainIndicatorType.KJ:
                    return I18n.Get("MainWidgetIndicatorTypeKJ");
                case TrainingStatsMainIndicatorType.Distance:
                    return I18n.Get("MainWidgetIndicatorTypeDistance");
                case TrainingStatsMainIndicatorType.Elevation:
                    return I18n.Get("MainWidgetIndicatorTypeElevation");
                default:
                    return string.Empty;
            }
        }
        
        /// <summary>
        /// Localized display name for a tile type; any type without a case here, such as
        /// AdvancedGradeFocus, gets an empty string.
        /// </summary>
        public static string GetIndicatorName(TrainingStatsIndicatorType type)
        {
            switch (type)
            {
                case TrainingStatsIndicatorType.Speed:
                    return I18n.Get("TrainingIndicatorTypeSpeed");
                case TrainingStatsIndicatorType.HeartRate:
                    return I18n.Get("TrainingIndicatorTypeHeartRate");
                case TrainingStatsIndicatorType.Cadence:
                    return I18n.Get("TrainingIndicatorTypeCadence");
                case TrainingStatsIndicatorType.BurnedKcal:
                    return I18n.Get("TrainingIndicatorTypeBurnedKcal");
                case TrainingStatsIndicatorType.Energy:
                    return I18n.Get("TrainingIndicatorTypeBurnedKj");
                case TrainingStatsIndicatorType.Distance:
                    return I18n.Get("TrainingIndicatorTypeRiddenDistance");
                case TrainingStatsIndicatorType.Climb:
                    return I18n.Get("TrainingIndicatorTypeElevationGain");
                case TrainingStatsIndicatorType.Grade:
                    return I18n.Get("TrainingIndicatorTypeGrade");
                case TrainingStatsIndicatorType.AdvancedGrade:
                    return I18n.Get("TrainingIndicatorTypeAdvancedGrade");
                case TrainingStatsIndicatorType.Power:
                    return I18n.Get("TrainingIndicatorTypeAbsolutePower");
                case TrainingStatsIndicatorType.PowerPerWeight:
                    return I18n.Get("TrainingIndicatorTypeWeightedPower");
                case TrainingStatsIndicatorType.Power3SecAvg:
                    return I18n.Get("TrainingIndicatorTypePower3SecAvg");
                case TrainingStatsIndicatorType.Power10SecAvg:
                    return I18n.Get("TrainingIndicatorTypePower10SecAvg");
                case TrainingStatsIndicatorType.NormalizedPower:
                    return I18n.Get("TrainingIndicatorTypeNormalizedPower");
                case TrainingStatsIndicatorType.Tss:
                    return I18n.Get("TrainingIndicatorTypeTss");
                case TrainingStatsIndicatorType.Ftp:
                    return I18n.Get("TrainingIndicatorTypeFtp");
                case TrainingStatsIndicatorType.SpeedAvg:
                    return I18n.Get("TrainingIndicatorTypeAvgSpeed");
                case TrainingStatsIndicatorType.HeartRateAvg:
                    return I18n.Get("TrainingIndicatorTypeAvgHeartRate");
                case TrainingStatsIndicatorType.CadenceAvg:
                    return I18n.Get("TrainingIndicatorTypeAvgCadence");
                case TrainingStatsIndicatorType.PowerAvg:
                    return I18n.Get("TrainingIndicatorTypeAvgPower");
                case TrainingStatsIndicatorType.PowerPerWeightAvg:
                    return I18n.Get("TrainingIndicatorTypeAvgPowerWkg");
                case TrainingStatsIndicatorType.SpeedMax:
                    return I18n.Get("TrainingIndicatorTypeMaxSpeed");
                case TrainingStatsIndicatorType.HeartRateMax:
                    return I18n.Get("TrainingIndicatorTypeMaxHeartRate");
                case TrainingStatsIndicatorType.CadenceMax:
                    return I18n.Get("TrainingIndicatorTypeMaxCadence");
                case TrainingStatsIndicatorType.PowerMax:
                    return I18n.Get("TrainingIndicatorTypeMaxPower");
                case TrainingStatsIndicatorType.PowerPerWeightMax:
                    return I18n.Get("TrainingIndicatorTypeMaxPowerWkg");
                case TrainingStatsIndicatorType.LapTime:
                    return I18n.Get("TrainingIndicatorTypeLapTime");
                case TrainingStatsIndicatorType.LapSpeedAvg:
                    return I18n.Get("TrainingIndicatorTypeLapAvgSpeed");
                case TrainingStatsIndicatorType.LapHeartRateAvg:
                    return I18n.Get("TrainingIndicatorTypeLapAvgHeartRate");
                case TrainingStatsIndicatorType.LapPowerAvg:
                    return I18n.Get("TrainingIndicatorTypeLapAvgPower");
                case TrainingStatsIndicatorType.LapCadenceAvg:
                    return I18n.Get("TrainingIndicatorTypeLapAvgCadence");
                default:
                    return string.Empty;
            }
        }
        
        /// <summary>
        /// Throttle interval for a tile: speed is refreshed every 250 ms and every other type every
        /// 100 ms. The grade-profile subclass does not use this value and passes TimeSpan.Zero
        /// instead.
        /// </summary>
        public static TimeSpan GetIndicatorUpdateFrequency(TrainingStatsIndicatorType type)
        {
            return type == TrainingStatsIndicatorType.Speed
                ? TimeSpan.FromMilliseconds(250)
                : TimeSpan.FromMilliseconds(100);
        }
        
        /// <summary>
        /// Main-widget types reuse the interval of the tile type that ToBaseIndicatorType maps them
        /// to.
        /// </summary>
        public static TimeSpan GetIndicatorUpdateFrequency(TrainingStatsMainIndicatorType type)
        {
            return GetIndicatorUpdateFrequency(type.ToBaseIndicatorType());
        }
        
        #endregion
        
        #region Private Methods
        
        /// <summary>
        /// Only a cadence tile maps to a highlighting attribute; every other type gets None.
        /// </summary>
        private static UiSydenorAttribute GetHighlightingAttribute(TrainingStatsIndicatorType type)
        {
            return type == TrainingStatsIndicatorType.Cadence
                ? UiSydenorAttribute.Cadence
                : UiSydenorAttribute.None;
        }
        
        /// <summary>
        /// Shared label writer for live and sample updates. NaN shows the dash and clears the unit.
        /// Otherwise parts[0] becomes the value, and parts[1], when present and not null, is
        /// upper-cased, optionally wrapped in the override pattern, and becomes the unit. When the
        /// formatter returns no unit part, the Unit label keeps its previous text.
        /// </summary>
        private static void UpdateIndicatorCommon(Indicator item, double value,
            Func<double, string[]> partsFormatFunc, string unitOverrideFormat = null)
        {
            if (double.IsNaN(value))
            {
                item.Value.text = MainIndicatorValuePlaceholder;
                item.Unit.text = null;
                return;
            }
            
            var parts = partsFormatFunc(value);
            
            item.Value.text = parts[0];
            
            if (parts.Length <= 1 || parts[1] == null)
            {
                return;
            }
            
            var unit = parts[1].ToUpper();
            
            if (unitOverrideFormat != null)
            {
                // With AvgPattern a unit "w" becomes "AVG (W)"; the pattern needs a {0} slot for
                // the unit.
                unit = string.Format(unitOverrideFormat, unit);
            }
            
            item.Unit.text = unit;
        }

        /// <summary>
        /// Text colors for the heart-rate zone badge: white for dark zone backgrounds and a dark
        /// color for bright ones.
        /// </summary>
        private readonly Color zoneColorLight = new Color32(255, 255, 255, 255);
        private readonly Color zoneColorDark = new Color32(17, 7, 40, 255);
        
        /// <summary>
        /// Adds the throttle in front of the shared writer. When the tile's ShouldUpdate reports
        /// that its interval has not passed, the value is not fetched and the labels keep their
        /// last text, so a costly fetch is skipped too.
        /// </summary>
        private static void UpdateIndicator(Indicator item, Func<double> valueFetchFunc,
            Func<double, string[]> partsFormatFunc, string unitOverrideFormat = null)
        {
            if (!item.CustomUpdateFrequency.ShouldUpdate())
            {
                return;
            }
            
            var value = valueFetchFunc();
            
            UpdateIndicatorCommon(item, value, partsFormatFunc, unitOverrideFormat);
        }
        
        /// <summary>
        /// Sample updates write straight through, with no throttle, so a sample tile is filled at
        /// the first call.
        /// </summary>
        private static void UpdateMockIndicator(Indicator item, double mockValue,
            Func<double, string[]> partsFormatFunc, string unitOverrideFormat = null)
        {
            UpdateIndicatorCommon(item, mockValue, partsFormatFunc, unitOverrideFormat);
        }
        
        /// <summary>
        /// Distances from 100,000 up to but not including 1,000,000 meters use the library overload
        /// with the extra argument 1. For example 150,000 takes that overload, while 99,999 and
        /// 1,000,000 use the default call.
        /// </summary>
        private static string[] FormatDistanceParts(double meters, UnitSystem unitSystem)
        {
            if (meters >= 100_000 && meters < 1_000_000)
            {
                return Units.FormatDistanceParts(meters, unitSystem, 1);
            }
            
            return Units.FormatDistanceParts(meters, unitSystem);
        }
        
        /// <summary>
        /// Recovers the current lap's average from the whole-session average. If the lap began
        /// after n samples averaging a, and the buffer now holds N samples averaging A, the lap
        /// average is (N*A - n*a)/(N - n), computed below as A + n/(N - n)*(A - a). With N = 10, A
        /// = 150, n = 4 and a = 120 this gives 150 + 4/6*30 = 170, which is 1020 over the 6 lap
        /// samples.
        /// </summary>
        private static double GetLapAverage(IRealRider rider, SydenorAttribute attribute)
        {
            var buffer = rider?.GetSamplesBuffer(attribute);
            
            if (buffer == null)
            {
                return double.NaN;
            }
            
            // Before any lap has finished, the current lap is the whole session, so the buffer
            // average is returned unchanged.
            if (rider.Laps.Count < 1)
            {
                return buffer.Average;
            }
            
            var lap = rider.Laps.Last();
            var bufferAverage = buffer.Average;
            
            // Stats saved when the last lap was created; if none were saved for this attribute,
            // NaN makes the tile show the dash.
            var statsOnLapCreation = lap.StatsOnLapCreation[attribute];
            
            if (statsOnLapCreation == null)
            {
                return double.NaN;
            }
            
            // The division is done in double, so when no samples have arrived since the lap began
            // the zero divisor gives an infinite or NaN result rather than an exception.
            return bufferAverage +
                   (double)statsOnLapCreation.SamplesCount
                   / (buffer.Count - statsOnLapCreation.SamplesCount)
                   * (bufferAverage - statsOnLapCreation.Average);
        }
        
        #endregion
        
        #region Supportive Types
        
        /// <summary>
        /// One inspector row pairing a tile type with the UXML asset that CreateIndicator clones
        /// for it.
        /// </summary>
        [Serializable]
        public struct IndicatorTemplate
        {
            public TrainingStatsIndicatorType Type;
            public VisualTreeAsset Asset;
        }
        
        /// <summary>
        /// Wraps a tile's visual tree, caches its named child elements, and owns the throttle state
        /// used between live updates.
        /// </summary>
        public class Indicator
        {
            /// <summary>
            /// Children are found by name under the root; Q returns null when a name is missing,
            /// and Value and Unit are later written without checks, so templates need "Value" and
            /// "Unit" elements.
            /// </summary>
            public Indicator(VisualElement root, TrainingStatsIndicatorType type, TimeSpan customUpdateFrequency)
            {
                Root = root;
                Widget = root.Q("Widget");
                Icon = root.Q("Icon");
                Value = root.Q<Label>("Value");
                Unit = root.Q<Label>("Unit");
                Type = type;
                CustomUpdateFrequency = new IndicatorCustomUpdateFrequency(customUpdateFrequency);
            }
            
            public VisualElement Root { get; }
            public VisualElement Widget { get; }
            public VisualElement Icon { get; }
            public Label Value { get; }
            public Label Unit { get; }
            public TrainingStatsIndicatorType Type { get; }
            /// <summary>
            /// Computed on each read from the type, so it always matches GetHighlightingAttribute.
            /// </summary>
            public UiSydenorAttribute HighlightingAttribute => GetHighlightingAttribute(Type);
            public IndicatorCustomUpdateFrequency CustomUpdateFrequency { get; }
        }

        /// <summary>
        /// A grade tile that also drives a climb profile built from the root's "SimplifiedClimb"
        /// element. TimeSpan.Zero is passed as its throttle interval, so its refresh rate does not
        /// come from GetIndicatorUpdateFrequency.
        /// </summary>
        public class AdvancedGradeIndicator : Indicator
        {
            public AdvancedGradeIndicator(VisualElement root, TrainingStatsIndicatorType type)
                : base(root, type, TimeSpan.Zero)
            {
                Grade = new AdvancedGradeIndicatorProfile(root.AssertQ("SimplifiedClimb"));
            }

            public AdvancedGradeIndicatorProfile Grade { get; }
        }
        
        #endregion
    }
}
