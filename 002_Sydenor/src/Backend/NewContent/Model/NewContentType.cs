/*
 * Explicit values zero through five keep each kind's number stable.
 */
namespace Sydenor.Backend.NewContent.Model
{
    public enum NewContentType
    {
        Route = 0,
        Workout = 1,
        Event = 2,
        Challenge = 3,
        AvatarPart = 4,
        TrainingPlan = 5,
    }
}
