/*
 * Empty message type with no data; only its type carries meaning.
 */
namespace Sydenor.Backend.WeeklyGoal
{
    public class WeeklyGoalClaimedMessage
    {
        public WeeklyGoalClaimedMessage()
        {
        }
    }
}
