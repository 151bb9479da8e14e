/*
 * Fetches the user's personal records from the BFF and keeps the last fetched list in memory. When
 * a ride ends, it works out distance, elevation, total energy and peak power over 1, 5 and 20
 * minutes from the activity. It compares each against the stored record of the same type for both
 * the all-time and the 30-day period. The loading starts in the constructor, and until it finishes
 * the list is null, so every positive value counts as a new record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Cache;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.PersonalRecords
{
    /// <summary>
    /// Loads the user's records from the BFF and finds those a finished ride beats. Records of
    /// both periods are checked; a kind with no stored record is beaten by any positive value.
    /// </summary>
    public class PersonalRecordsManager : IPersonalRecordsManager
    {
        /// <summary>
        /// Pairs each peak power record with its window length in power samples (seconds).
        /// </summary>
        private static readonly (PersonalRecordType Type, int Seconds)[] PeakPowerWindows =
        {
            (PersonalRecordType.PeakPower1Min, 60),
            (PersonalRecordType.PeakPower5Min, 300),
            (PersonalRecordType.PeakPower20Min, 1200),
        };

        private readonly IBffPersonalRecordsClient client;
        private readonly ICurrentDateTimeProvider dateTimeProvider;
        /// <summary>
        /// Null until the first load completes; each later GetPersonalRecordsAsync replaces it.
        /// </summary>
        private List<PersonalRecordItem> records;

        public PersonalRecordsManager(IBffPersonalRecordsClient client, IOAuthTokenProvider authTokenProvider,
            ICurrentDateTimeProvider dateTimeProvider, IEventAggregator eventAggregator,
            ISydenorCacheBuilderFactory cacheBuilderFactory)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            this.dateTimeProvider = dateTimeProvider;
            // The user's records are known before a ride ends, so a beaten record keeps its kind's name and badge.
            _ = GetPersonalRecordsAsync();
        }

        public async Task<List<PersonalRecordItem>?> GetPersonalRecordsAsync()
        {
            var data = await client.GetPersonalRecordsAsync().ConfigureAwait(false);
            // A null response gives an empty list, and contracts with an unknown type are dropped.
            records = data?.Select(ToItem).Where(r => r != null).ToList() ?? new List<PersonalRecordItem>();
            return records;
        }

        public List<PersonalRecordItem>? AnalyzeActivityForRecords(ITrainingActivity data, IRealRider realRider)
        {
            // A null activity gives null, while an activity with no beaten records gives an empty
            // list.
            if (data == null)
            {
                return null;
            }

            var values = new Dictionary<PersonalRecordType, double>
            {
                [PersonalRecordType.LongestRide] = data.ElapsedDistanceInMeters,
                [PersonalRecordType.BiggestClimb] = data.ElevationGainInMetres,
            };
            // Without a power series, only distance and climb are checked.
            if (data.Timeseries != null && data.Timeseries.TryGetValue(SydenorAttribute.Power, out var power) && power != null)
            {
                // Power is sampled once a second, so its sum is the energy in joules.
                values[PersonalRecordType.MostEnergy] = power.Where(p => !double.IsNaN(p)).Sum();
                foreach (var (type, seconds) in PeakPowerWindows)
                {
                    values[type] = ActivityValuesBuffer.PeakAverage(power, seconds);
                }
            }

            // Uses the injected clock when there is one, otherwise UTC now; every new record gets
            // this date.
            var now = dateTimeProvider?.GetNow() ?? DateTime.UtcNow;
            var result = new List<PersonalRecordItem>();
            // Each type is checked against both periods, so one ride can yield two items of the
            // same type.
            foreach (var period in new[] { PersonalRecordPeriod.AllTime, PersonalRecordPeriod.Days30 })
            {
                foreach (var (type, value) in values)
                {
                    var stored = records?.FirstOrDefault(r => r.Type == type && r.Period == period);
                    // Example: stored all-time longest ride 50000 m and 30-day 30000 m; a 40000 m
                    // ride beats only the 30-day record. A zero value never counts.
                    if (value > 0 && (stored == null || value > stored.Value))
                    {
                        // A new record keeps the name and badge of the kind it beats.
                        var kind = stored ?? records?.FirstOrDefault(r => r.Type == type);
                        result.Add(new PersonalRecordItem(type, period, value, now) { RootName = kind?.RootName, IconUri = kind?.IconUri });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// An unknown type gives null, an unknown period falls back to AllTime, and an icon link
        /// that is not an absolute URI leaves IconUri null.
        /// </summary>
        private static PersonalRecordItem ToItem(PersonalRecordContractData data) =>
            Enum.TryParse<PersonalRecordType>(data.Type, true, out var type)
                ? new PersonalRecordItem(type,
                    Enum.TryParse<PersonalRecordPeriod>(data.Period, true, out var period) ? period : PersonalRecordPeriod.AllTime,
                    data.Value, data.Date)
                {
                    RootName = data.RootName,
                    IconUri = Uri.TryCreate(data.IconUrl, UriKind.Absolute, out var icon) ? icon : null
                }
                : null;
    }
}
