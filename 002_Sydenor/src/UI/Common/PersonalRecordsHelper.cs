using System;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Common
{
    /// <summary>
    /// Texts of personal records: the value in the record's own unit and the period it covers.
    /// </summary>
    public static class PersonalRecordsHelper
    {
        /// <summary>
        /// Distances and climbs are in metres, energy in joules, FTP and peak powers in watts.
        /// </summary>
        public static string FormatQuantity(double value, PersonalRecordType type, UnitSystem unitSystem) => type switch
        {
            PersonalRecordType.LongestRide => Units.FormatDistance(value, unitSystem),
            PersonalRecordType.BiggestClimb => Units.FormatClimb(value, unitSystem),
            PersonalRecordType.MostEnergy => Units.FormatEnergy(value),
            PersonalRecordType.NewFtp or PersonalRecordType.PeakPower1Min or PersonalRecordType.PeakPower5Min
                or PersonalRecordType.PeakPower20Min => Units.FormatPower(value),
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        public static string FormatPeriodType(this PersonalRecordPeriod period) =>
            I18n.Get(period == PersonalRecordPeriod.AllTime ? "PersonalRecordScreenAllTime" : "PersonalRecordScreen30Days");
    }
}
