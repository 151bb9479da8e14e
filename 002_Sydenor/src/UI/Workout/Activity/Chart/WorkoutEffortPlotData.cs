/*
 * Recorded power and distance samples, the interval skips, and the FTP and weight used to convert
 * power into workout units.
 */
using System.Collections.Generic;
using Sydenor.Backend.Workout;

namespace Sydenor.UI.Workout.Activity.Chart
{
    public class WorkoutEffortPlotData
    {
        public List<double> PowerSamples;
        public List<double> DistanceSamples;
        public List<WorkoutIntervalSkip> Skips;
        public double Ftp;
        public double Weight;
    }
}
