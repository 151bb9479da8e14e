/*
 * Enums that classify what a ride tutorial refers to, a route or a workout, and which rider type
 * it targets.
 */
namespace Sydenor.Backend.Tutorial.Model
{
    public enum RideTutorialEntityType
    {
       Route,
       Workout
    }

    public enum RideTutorialRiderType
    {
        Default, 
        Adventure, 
        Training, 
        Social, 
        Triathlon,
        Unknown
    }
}
