/*
 * Extension helpers that read times and a display name from any training, choosing by runtime
 * type. Event trainings report EventTime for both moving and elapsed time, and a null training
 * gives 0.
 */
namespace Sydenor.Backend.Training
{
    public static class TrainingExtensions
    {
        public static double GetTrainingTime(this ITraining training)
        {
            // EventTraining is tested first, so event trainings never reach the plain timer value.
            return training switch
            {
                EventTraining ev => ev.EventTime,
                null => 0,
                _ => training.Time
            };
        }

        public static double GetTrainingElapsedTime(this ITraining training)
        {
            return training switch
            {
                EventTraining ev => ev.EventTime,
                null => 0,
                _ => training.TotalTime
            };
        }

        public static string TrainingDisplayName(this ITraining training)
        {
            // Arms are tested from the top, so the race, group ride and workout cases win over the
            // RouteTraining case; null and other types give an empty string.
            return training switch
            {
                RaceTraining race => race.OnlineRace.Title,
                GroupRideTraining group => group.GroupRide.Title,
                WorkoutTraining workout => workout.Workout.Name,
                RouteTraining route => route.RouteData.RouteOverview.Name,
                _ => string.Empty
            };
        }
    }
}
