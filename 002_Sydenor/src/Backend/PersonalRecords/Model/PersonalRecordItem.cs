using System;

namespace Sydenor.Backend.PersonalRecords.Model
{
    /// <summary>
    /// One personal record: the value (m, J, W…) of a kind, held over a period.
    /// </summary>
    public class PersonalRecordItem
    {
        public PersonalRecordItem(PersonalRecordType type, PersonalRecordPeriod period, double value, DateTime? date = null,
            string rootName = null, Uri iconUri = null)
        {
            Type = type;
            Period = period;
            Value = value;
            Date = date;
            RootName = rootName;
            IconUri = iconUri;
        }

        public PersonalRecordType Type { get; }
        public PersonalRecordPeriod Period { get; }
        public double Value { get; }
        public DateTime? Date { get; }

        /// <summary>
        /// The record kind's display name and badge, as the server gives them.
        /// </summary>
        public string RootName { get; }
        public Uri IconUri { get; }
    }
}
