/*
 * Message carrying the data of one achievement the user has just completed.
 */
namespace Sydenor.Backend.Career.Achievements
{
    public class CareerAchievementCompletedMessage
    {
        public CareerAchievementData Achievement { get; }

        public CareerAchievementCompletedMessage(CareerAchievementData achievement)
        {
            Achievement = achievement;
        }
    }
}
