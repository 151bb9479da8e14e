/*
 * Data-free message type; receivers can react only to its type, since it carries no fields.
 */
namespace Sydenor.Backend.Workout.Messages
{
    public class TrendingWorkoutsRefreshedMessage
    {
        public TrendingWorkoutsRefreshedMessage()
        {
        }
    }
}
