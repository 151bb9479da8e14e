/*
 * Address of the workout detail screen, carrying the workout id as an address parameter, plus a
 * recommendation id and an optional inactive-training-plan flag.
 */
using System;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.ContentProvider;

namespace Sydenor.Backend.Workout.Content
{
    public class WorkoutDetailScreenAddress : BaseScreenAddress, IWithRecommendationId
    {
        public const string WorkoutIdParamName = "workout-id";

        public string RecommendationId { get; }
        public int WorkoutId { get; }

        public WorkoutDetailScreenAddress(int workoutId, string recommendationId = null, bool isFromInactiveTrainingPlan = false) 
            : base(
                ScreenType.WorkoutDetailScreen,
                new Func<AddressParameters>(() =>
                {
                    // The parameters are built in an immediately invoked lambda so the flag can be
                    // added conditionally inside the base constructor call; workout 5 from an
                    // inactive plan gives workout-id=5 and
                    // workout-from-inactive-training-plan=true, and otherwise the flag is left
                    // out.
                    var builder = AddressParameters.Builder().Add(WorkoutIdParamName, workoutId);
                    if (isFromInactiveTrainingPlan)
                    {
                        builder.Add("workout-from-inactive-training-plan", true);
                    }

                    return builder.Build();
                })()
            )
        {
            RecommendationId = recommendationId;
            WorkoutId = workoutId;
        }

        /// <summary>
        /// Address of the workout detail screen type with no parameters.
        /// </summary>
        public static readonly IScreenAddress Any = new BasicScreenAddress(ScreenType.WorkoutDetailScreen);
    }
}
