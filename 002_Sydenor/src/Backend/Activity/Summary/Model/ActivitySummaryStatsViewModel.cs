/*
 * Copies the headline figures of a finished activity into read-only properties for the summary
 * screen, keeping distance and elevation in metres and times in seconds as the activity reports
 * them.
 */
using Sydenor.Backend.Activity.Model;

namespace Sydenor.Backend.Activity.Summary.Model
{
	public class ActivitySummaryStatsViewModel
    {
	    public double Distance { get; }
	    public double Elevation { get; }
	    public double MovingTime { get; }
	    public double TotalTime { get; }
	    public double TSS { get; }
	    public double IF { get; }
	    public double AvgCadence { get; }
	    public double AvgSpeed { get; }
	    public double BurnedKCal { get; }
	    public ActivitySummaryStatsViewModel(ITrainingActivity activity)
	    {
		    Distance = activity.ElapsedDistanceInMeters;
		    Elevation = activity.ElevationGainInMetres;
		    MovingTime = activity.MovingTimeInSeconds;
		    TotalTime = activity.ElapsedTimeInSeconds;
		    TSS = activity.TrainingStressScore;
		    IF = activity.IntensityFactor;
		    // Average cadence and speed come from the per-attribute stats. When an attribute has
		    // no stats entry, the value is NaN rather than 0, so a missing sensor stays
		    // distinguishable.
		    AvgCadence = activity.TimeseriesStats.TryGetValue(SydenorAttribute.Cadence, out var cadenceStats) ? cadenceStats.Avg : double.NaN;
		    AvgSpeed = activity.TimeseriesStats.TryGetValue(SydenorAttribute.Speed, out var speedStats) ? speedStats.Avg : double.NaN;
		    BurnedKCal = activity.BurnedKCal;
	    }
    }
}
