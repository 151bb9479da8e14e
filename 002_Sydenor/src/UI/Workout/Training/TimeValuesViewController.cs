/*
 * Each frame reads the rider's training time, remaining workout time, distance and climb, and
 * forwards values that changed to the sibling TimeValuesView. That view filters them by the
 * IsDistance and ShowEta flags kept here. IsDistance is recomputed whenever SydenorRider is
 * assigned.
 */
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Workout;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Workout.Training
{
  public class TimeValuesViewController : ViewController
  {
    public enum TimeType
    {
      Actual,
      Remaining,
      Distance,
      Climb
    }

    public bool ShowEta { get; set; } = true;
    
    public bool IsDistance { get; set; }

    /// <summary>
    /// Last values pushed to the view. Starting at -double.MaxValue makes the first comparisons
    /// exceed the 0.5 threshold.
    /// </summary>
    private double lastEta = -double.MaxValue;
    private double lastRemaining = -double.MaxValue;
    private double lastDistance = -double.MaxValue;
    private double lastRemainingDistance = -double.MaxValue;
    private double lastClimb = -double.MaxValue;

    private double lastRemainingClimb = -double.MaxValue;

    private int newActual;
    private int newRemaining;

    private TimeValuesView view;

    private BaseRouteRider sydenorRider;

    public BaseRouteRider SydenorRider
    {
      get => this.sydenorRider;
      set
      {
        this.sydenorRider = value;
        // True only for a WorkoutRider whose workout duration type is distance. Any other rider,
        // or null, gives false.
        this.IsDistance = this.sydenorRider is WorkoutRider wr && wr.Workout.DurationType == ArApp.Bff.Model.Response.DurationContractType.Distance;
      }
    }

    protected override void Awake()
    {
      base.Awake();

      this.view = this.GetComponent<TimeValuesView>();
    }

    private void Update()
    {
      if (this.SydenorRider == null)
      {
        return;
      }

      var actual = this.SydenorRider.TrainingTime;

      if (System.Math.Abs(actual - this.lastEta) > 0.5)
      {
        this.UpdateValue(TimeType.Actual, actual, 0);
        this.lastEta = this.newActual;
      }

      // Remaining time, distance and climb need a workout, so other rider types get only the
      // actual time.
      if (!(this.SydenorRider is WorkoutRider rider))
      {
        return;
      }

      if (!this.IsDistance)
      {
        // Only time-based workouts compute a remaining-time value.
        var remaining = rider.Workout.Duration - rider.WorkoutTime;

        if (System.Math.Abs(remaining - this.lastEta) > 0.5)
        {
          this.UpdateValue(TimeType.Remaining, remaining, 0);
          this.lastRemaining = this.newRemaining;
        }
      }

      var workout = rider.Workout;

      var distance = rider.Distance;
      var remainingDistance = workout.Duration - distance;

      var elevation = rider.Climb;
      // Remaining climb is the recommended route's total ascended meters minus the climb so far.
      var remainingElevation = workout.RecommendedRouteDetail.RouteOverview.AscendedMeters - elevation;

      // Values are resent only when either number moved by more than 0.5, which spares label
      // updates on most frames. The remaining part is negated to match the "-999.9" placeholder:
      // for example, Duration 20000 and distance 5000 send -15000.
      if (System.Math.Abs(distance - this.lastDistance) > 0.5 || System.Math.Abs(remainingDistance - this.lastRemainingDistance) > 0.5)
      {
        this.UpdateValue(TimeType.Distance, distance, -remainingDistance);
        this.lastDistance = distance;
        this.lastRemainingDistance = remainingDistance;
      }

      if (System.Math.Abs(elevation - this.lastClimb) > 0.5 || System.Math.Abs(remainingElevation - this.lastRemainingClimb) > 0.5)
      {
        this.UpdateValue(TimeType.Climb, elevation, -remainingElevation);
        this.lastClimb = elevation;
        this.lastRemainingClimb = remainingElevation;
      }
    }

    private void UpdateValue(TimeType timeType, double value, double secondaryValue = 0)
    {
      // A NaN primary value is dropped; the secondary value is not checked.
      if (double.IsNaN(value))
      {
        return;
      }

      this.view.UpdateValue(timeType, value, secondaryValue);
    }
  }
}
