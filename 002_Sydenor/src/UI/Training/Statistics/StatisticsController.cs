/*
 * Fills a statistics view with one rider's ride figures. Awake takes the statistics view on the
 * same object and gets the settings and profile managers from the IoC container, and every other
 * member relies on those fields. Each UpdateStatistics call reads distance, climb, sample buffers
 * and training metrics from the rider and passes them to the view, with the user's unit system
 * where a value has units. A missing sample buffer becomes a NaN pair, and only the desktop view
 * also receives cadence, watts per kilogram and FTP percentages.
 */
using Caliburn.Micro;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.Statistics
{
  public class StatisticsController : ViewController
  {
    private StatisticsViewBase view;

    private IUserSettingsManager userSettingsManager;
    private IUserProfileManager userProfileManager;

    public float UIScale { get { return userSettingsManager.GetLocalSettings().UIScale; } }

    /// <summary>
    /// Read from the current user on every access, so a unit change in the profile shows at the
    /// next update.
    /// </summary>
    private UnitSystem UnitSystem { get { return userProfileManager.GetUser().UnitSystem; } }

    /// <summary>
    /// The mobile training screen reads this to decide which charts stay visible.
    /// </summary>
    public bool StatisticsDisplayed { get { return view.Active; } }

    protected override void Awake()
    {
      base.Awake();
      view = GetComponent<StatisticsViewBase>();
      userSettingsManager = IoC.Get<IUserSettingsManager>();
      userProfileManager = IoC.Get<IUserProfileManager>();
    }

    public void SetSize(bool compact)
    {
      view.SetSize(compact);
    }

    public void UpdateStatistics(RouteRider mainRider)
    {
      view.SetDistanceStatistic(mainRider.Distance, UnitSystem);
      
      // Remaining distance is route length minus the rider's position along the route, e.g. 20000
      // - 12500 = 7500.
      double distanceToFinish = mainRider.Route.Length - mainRider.RouteDistance;
      view.SetDistanceToFinishStatistic(distanceToFinish, UnitSystem);

      view.SetElevationStatistic(mainRider.Climb, UnitSystem);
      // Average slope in percent is climb over distance times 100, e.g. 150 / 5000 * 100 = 3. With
      // zero distance NaN is sent instead of dividing by zero, and MaxSlope is scaled by 100 the
      // same way.
      view.SetSlopeStatistic(mainRider.Distance > 0 ? mainRider.Climb / mainRider.Distance * 100 : double.NaN, mainRider.MaxSlope * 100);

      // A null buffer means there are no samples for that attribute, and NaN is sent in their
      // place. powerValues is used again below for the desktop-only figures.
      var powerValues = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.Power);
      if (powerValues != null)
        view.SetPowerStatistics(powerValues.Average, powerValues.Maximum);
      else
        view.SetPowerStatistics(double.NaN, double.NaN);

      view.SetTssIfStatistic(mainRider.TrainingStressScore, mainRider.IntensityFactor);

      var speedValues = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.Speed);
      if (speedValues != null)
        view.SetSpeedStatistic(speedValues.Average, speedValues.Maximum, UnitSystem);
      else
        view.SetSpeedStatistic(double.NaN, double.NaN, UnitSystem);

      view.SetEnergyStatistic(mainRider.Work);

      var hearRateValues = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.HeartRate);
      if (hearRateValues != null)
        view.SetHeartRateStatistic(hearRateValues.Average, hearRateValues.Maximum);
      else
        view.SetHeartRateStatistic(double.NaN, double.NaN);

      // Only the desktop view has setters for cadence, W/kg and FTP, so other views skip this
      // block.
      StatisticsViewDesktop desktopView = view as StatisticsViewDesktop;
      if (desktopView != null)
      {
        var cadenceValues = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.Cadence);
        if (cadenceValues != null)
          desktopView.SetCadenceStatistic(cadenceValues.Average, cadenceValues.Maximum);
        else
          desktopView.SetCadenceStatistic(double.NaN, double.NaN);

        if (powerValues != null)
        {
          // Power divided by rider weight, e.g. an average of 210 with a weight of 70 gives 3.
          desktopView.SetWpkgStatistic(powerValues.Average / mainRider.Weight, powerValues.Maximum / mainRider.Weight);
          // Power as a percentage of FTP, e.g. 210 / 250 * 100 = 84.
          desktopView.SetFtpStatistic(powerValues.Average / mainRider.Ftp * 100, powerValues.Maximum / mainRider.Ftp * 100);
        }
        else
        {
          desktopView.SetWpkgStatistic(double.NaN, double.NaN);
          desktopView.SetFtpStatistic(double.NaN, double.NaN);
        }
      }
    }
  }
}
