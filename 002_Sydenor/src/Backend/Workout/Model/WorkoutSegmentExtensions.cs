using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Workout.Model
{
    public static class WorkoutSegmentExtensions
    {
        /// <summary>The first segment with the highest value; null for no segments.</summary>
        public static WorkoutSegment GetMaximumSegment(this IEnumerable<WorkoutSegment> segments, Func<WorkoutSegment, float> valueFunc)
        {
            return segments?.Aggregate((WorkoutSegment)null, (best, s) => best == null || valueFunc(s) > valueFunc(best) ? s : best);
        }

        /// <summary>The first segment with the lowest value; null for no segments.</summary>
        public static WorkoutSegment GetMinimumSegment(this IEnumerable<WorkoutSegment> segments, Func<WorkoutSegment, float> valueFunc)
        {
            return segments?.Aggregate((WorkoutSegment)null, (best, s) => best == null || valueFunc(s) < valueFunc(best) ? s : best);
        }
    }
}
