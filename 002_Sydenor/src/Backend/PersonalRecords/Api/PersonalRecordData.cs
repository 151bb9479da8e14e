using System;

namespace Sydenor.Backend.PersonalRecords.Api
{
    /// <summary>
    /// A stored personal record as the gateway returns it.
    /// </summary>
    public class PersonalRecordData
    {
        public string Type { get; set; }
        public string Period { get; set; }
        public double Value { get; set; }
        public DateTime? Date { get; set; }
    }
}
