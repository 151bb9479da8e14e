using System;

namespace Sydenor.Backend.PersonalRecords.Model
{
    /// <summary>
    /// One personal record: the value (m, J, W…) of a kind, held over a period.
    /// </summary>
    public class PersonalRecordItem
    {
        public PersonalRecordItem(PersonalRecordType type, PersonalRecordPeriod period, double value, DateTime? date = null)
        {
            Type = type;
            Period = period;
            Value = value;
            Date = date;
        }

        public PersonalRecordType Type { get; }
        public PersonalRecordPeriod Period { get; }
        public double Value { get; }
        public DateTime? Date { get; }
        /// <summary>The record's display name and badge, as the BFF gives them; null when unknown.</summary>
        public string RootName { get; set; }
        public Uri IconUri { get; set; }
    }
}
