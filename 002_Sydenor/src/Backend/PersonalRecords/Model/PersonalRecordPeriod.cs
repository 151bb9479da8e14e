/*
 * AllTime is zero, the default; Days30 is the only bounded window.
 */
namespace Sydenor.Backend.PersonalRecords.Model
{
    public enum PersonalRecordPeriod
    {
        AllTime = 0,
        Days30 = 1,
    }
}
