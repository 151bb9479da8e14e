/*
 * Saves finished training activities to the device health store through an IHealthAdapter, after a
 * chain of gates. An activity passes only if the adapter is available, exhibition mode is off, the
 * local health setting is on, it lasted at least 30 seconds, it has a positive calorie count, and
 * the adapter reports that the user enabled the integration. The second overload turns an
 * ITrainingActivity into those arguments. Failures around the adapter calls are logged as
 * warnings, not thrown.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Health.Adapter;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using PeldaRia.Logging;

namespace Sydenor.Backend.Health
{
    [UsedImplicitly]
    public class HealthActivityManager : IHealthActivityManager
    {
        private readonly IHealthAdapter healthAdapter;
        private readonly IUserSettingsManager userSettingsManager;
        private readonly AppSettingsManager appSettingsManager;

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public HealthActivityManager(IUserSettingsManager userSettingsManager, IHealthAdapter healthAdapter,
            AppSettingsManager appSettingsManager)
        {
            this.userSettingsManager = userSettingsManager ?? throw new ArgumentNullException(nameof(userSettingsManager));
            this.healthAdapter = healthAdapter ?? throw new ArgumentNullException(nameof(healthAdapter));
            // Not null-checked; a null manager is read as exhibition mode off.
            this.appSettingsManager = appSettingsManager;
        }

        /// <summary>
        /// The comparison is strict less-than, so exactly 30 seconds is accepted.
        /// </summary>
        private static readonly TimeSpan HealthActivityMinimumDuration = TimeSpan.FromSeconds(30);

        public async Task SaveHealthActivityAsync(DateTime startTime, TimeSpan activityTime, double energyBurned, double distanceInMeters = 0)
        {
            if (!healthAdapter.IsHealthIntegrationAvailable)
                return;

            Log.Debug("Try to save health activity [StartTime: {StartTime}, EndTime: {ActivityTime}, EnergyBurned: {EnergyBurned}kcal, Distance: {Distance}m]",
                startTime, activityTime, energyBurned, distanceInMeters);

            // Settings are loaded on every call.
            bool isExhibitionMode = appSettingsManager?.Load().ExhibitionMode ?? false;
            if (isExhibitionMode)
                return;

            var userSettings = userSettingsManager.GetLocalSettings();
            if (!userSettings.AppleHealthIntegrationEnabled)
                return;

            if (activityTime < HealthActivityMinimumDuration)
            {
                Log.Debug("Minimal interval is not reached, activity will not be imported to Health integration "
                    + "[StartTime: {StartTime}, EndTime: {EndTime}, Interval: {Interval}]",
                    startTime, activityTime, HealthActivityMinimumDuration);
                return;
            }

            // The NaN test is needed because NaN <= 0 is false, so NaN would otherwise get
            // through.
            if (energyBurned <= 0 || double.IsNaN(energyBurned))
            {
                Log.Debug("Calories burned is not valid, activity will not be imported to Health integration [energyBurned: {EnergyBurned}kcal]", energyBurned);
                return;
            }

            // Only the adapter calls are inside the try; an exception from the settings reads
            // above propagates to the caller.
            try
            {
                var enabled = await healthAdapter.IsHealthIntegrationEnabledByUserAsync();
                if (enabled)
                {
                    Log.Debug("Health intergration is enabled, try to save health activity.");
                    // Example: a start of 10:00 plus 45 minutes gives an end time of 10:45.
                    var endTime = startTime.Add(activityTime);
                    await healthAdapter.SaveHealthActivityAsync(startTime, endTime, energyBurned, distanceInMeters);
                    Log.Info("Health activity was saved [StartTime: {StartTime} ActivityTime: {EndTime}, Calories: {Calories}, Distance: {Distance}m]",
                        startTime, activityTime, energyBurned, distanceInMeters);
                }
                else
                {
                    Log.Debug("Health integration is not enabled");
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Health activity save fail, cause: {Message}", e.Message);
            }
        }

        /// <summary>
        /// The try catches only exceptions thrown while the arguments are read, such as a null
        /// activity or an overflowing TimeSpan; after a catch a completed task is returned.
        /// </summary>
        public Task SaveHealthActivityAsync(ITrainingActivity trainingActivity)
        {
            try
            {
                // Seconds become a duration, so 1800 seconds becomes 30 minutes.
                return SaveHealthActivityAsync(trainingActivity.StartTimeUtc,
                    TimeSpan.FromSeconds(trainingActivity.ElapsedTimeInSeconds), trainingActivity.BurnedKCal, trainingActivity.ElapsedDistanceInMeters);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Health activity save fail, cause: {Message}", e.Message);
            }

            return Task.CompletedTask;
        }
    }
}
