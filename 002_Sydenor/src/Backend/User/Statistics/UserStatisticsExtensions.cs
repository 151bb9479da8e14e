using System.Linq;

using ArApp.Bff.Model.Response.UserStatistics;

#if NUNIT
using NLog;
using PeldaRia.Logging;
#endif

using Sydenor.Backend.Utils;

using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User.Statistics
{
    public static class UserStatisticsExtensions
    {
        public static string Format(this StatisticType type, float value, UnitSystem unitSystem)
        {
            switch (type)
            {
                case StatisticType.Distance:
                    return Units.FormatDistance(value, unitSystem);
                case StatisticType.Elevation:
                    return Units.FormatClimb(value, unitSystem);
                case StatisticType.Time:
                    return TimeFormatter.Format(value, TimeFormat.Style10);
                case StatisticType.Energy:
                    return FormatEnergy(value);
                case StatisticType.Power:
                    return Units.FormatPower(value, UnitFormat.Style1);
                case StatisticType.Speed:
                    return Units.FormatSpeed(value, unitSystem);
                case StatisticType.Cadence:
                    return $"{value:F0}";
                case StatisticType.Calories:
                    return Units.FormatCalories(value);
                default:
                    return value.ToString();
            }
        }

        public static bool CheckStatisticsCalculated(this UserStatisticsContractData data)
        {
            var last7Days = data.Last7Days
                .FirstOrDefault(d => d.Type == StatisticType.Distance);

            var last30Days = data.Last30Days
                .FirstOrDefault(d => d.Type == StatisticType.Distance);

            var lifetime = data.Lifetime.FirstOrDefault(d => d.Type == StatisticType.Distance);

            var anyStatsHasData = last7Days is { Value: > 0 } ||
                                              last30Days is { Value: > 0 } ||
                                              lifetime is { Value: > 0 };

            return anyStatsHasData;
        }

        private static string FormatEnergy(float value)
        {
            value = (float) global::PeldaRia.Utils.Units.UnitConverter.ConvertEnergy(value, Unit.Kilojoule,
                Unit.Joule);
            return Units.FormatEnergy(value);
        }
    }
}
