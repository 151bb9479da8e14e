/*
 * Achievement categories. Unknown is declared last, so the enum's default value, zero, is Calories
 * and not Unknown.
 */
namespace Sydenor.Backend.Career.Achievements
{
    public enum AchievementType
    {
        Calories,
        Distance,
        Elevation,
        Duration,
        CountriesVisited,
        WorkoutsCompleted,
        Unknown,
    }
}
