/*
 * Empty marker type that carries no data, so only its type tells receivers anything.
 */
namespace Sydenor.Backend.Achievement
{
    public class CareerAchievementsRefreshedMessage
    {
    }
}
