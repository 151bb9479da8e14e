/*
 * Classifies an ActivityTrainingType into overlapping groups: competitive modes (group ride, race,
 * route time trial), the race-or-time-trial subset of those, and single-value checks for plain
 * route, race and group ride. Each method is a pure comparison with no shared state, and any value
 * not listed returns false.
 */
using Sydenor.Backend.Activity.Model;

namespace Sydenor.Backend.Activity
{
    public static class ActivityTrainingTypeExtensions
    {
        public static bool IsCompetitiveMode(this ActivityTrainingType trainingType)
        {
            return trainingType switch
            {
                ActivityTrainingType.GroupRide => true,
                ActivityTrainingType.Race => true,
                ActivityTrainingType.RouteTimeTrial => true,
                _ => false
            };
        }
        
        /// <summary>
        /// Matches IsCompetitiveMode minus GroupRide, so every type true here is also true there.
        /// </summary>
        public static bool IsRaceOrTimeTrial(this ActivityTrainingType trainingType)
        {
            return trainingType switch
            {
                ActivityTrainingType.RouteTimeTrial => true,
                ActivityTrainingType.Race => true,
                _ => false
            };
        }

        /// <summary>
        /// True only for Route; RouteTimeTrial is not counted as a plain ride.
        /// </summary>
        public static bool IsJustRide(this ActivityTrainingType trainingType)
        {
            return trainingType == ActivityTrainingType.Route;
        }

        public static bool IsRace(this ActivityTrainingType trainingType)
        {
            return trainingType == ActivityTrainingType.Race;
        }
        
        public static bool IsGroupRide(this ActivityTrainingType trainingType)
        {
            return trainingType == ActivityTrainingType.GroupRide;
        }
    }
}
