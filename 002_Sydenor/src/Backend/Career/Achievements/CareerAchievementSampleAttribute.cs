/*
 * Sample attribute kinds numbered from 1001, so no member has the value zero.
 */
namespace Sydenor.Backend.Career.Achievements
{
    public enum CareerAchievementSampleAttribute
    {
        Distance = 1001,
        Time = 1002,
        Elevation = 1003,
        KCal = 1004,
    }
}
