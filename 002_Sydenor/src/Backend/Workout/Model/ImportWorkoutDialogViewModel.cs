/*
 * Holds the result of a workout import as built by WorkoutManager.ImportWorkoutAsync: the new
 * workout's id, name, description and segments.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.Workout.Model
{
    public class ImportWorkoutDialogViewModel
    {
        public int WorkoutId { get; set; }
        
        public string Name { get; set; }

        public string Description { get; set; }

        public IReadOnlyList<WorkoutSegment> Segments { get; set; }
    }
}
