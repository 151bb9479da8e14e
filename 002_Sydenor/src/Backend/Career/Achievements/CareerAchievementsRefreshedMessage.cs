/*
 * Empty message signalling that career achievements were refreshed.
 */
namespace Sydenor.Backend.Career.Achievements
{
    public class CareerAchievementsRefreshedMessage
    {
        public CareerAchievementsRefreshedMessage()
        {
        }
    }
}
