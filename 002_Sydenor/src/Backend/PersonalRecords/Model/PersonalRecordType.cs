/*
 * Seven record kinds, three of which are peak-power durations: 1, 5 and 20 minutes.
 */
namespace Sydenor.Backend.PersonalRecords.Model
{
    public enum PersonalRecordType
    {
        LongestRide = 0,
        BiggestClimb = 1,
        MostEnergy = 2,
        NewFtp = 3,
        PeakPower1Min = 4,
        PeakPower5Min = 5,
        PeakPower20Min = 6,
    }
}
