/*
 * Message that carries the career achievement data given at construction, exposed read-only
 * through Achievement.
 */
namespace Sydenor.Backend.Achievement
{
    public class CareerAchievementCompletedMessage
    {
        public CareerAchievementData Achievement
        {
            get;
        }

        public CareerAchievementCompletedMessage(CareerAchievementData achievement)
        {
            Achievement = achievement;
        }
    }
}
