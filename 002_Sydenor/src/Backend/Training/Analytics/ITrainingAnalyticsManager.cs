/*
 * Sends start and completion analytics for trainings. The start call takes the prepare settings
 * and whether the device is ready. The completion overloads take a warmup, a cooldown, a generic
 * route training, a prepared analytics data object, or nothing at all.
 */
using System.Threading.Tasks;
using MPCommon.Messages;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.Training;

namespace Sydenor.Backend.Training.Analytics
{
    public interface ITrainingAnalyticsManager
    {
        Task SendActivityStartRequestedAsync(TrainingPrepareSettingsData settings, bool deviceReady);
        Task SendActivityCompletedAsync(WarmupTraining warmup, bool videoAvailable, ConnectionLimitationStatus status, double powerRation);
        Task SendActivityCompletedAsync(CooldownTraining cooldown, bool videoAvailable, ConnectionLimitationStatus status, double powerRation);

        /// <summary>
        /// Unlike the warmup and cooldown overloads, this one takes no ConnectionLimitationStatus;
        /// TRider must derive from BaseRouteRider.
        /// </summary>
        Task SendActivityCompletedAsync<TRider>(BaseRouteTraining<TRider> workout,
            bool videoAvailable,
            double powerRation)
            where TRider : BaseRouteRider;
        
        Task SendActivityCompletedAsync(IRouteActivityAnalyticsData analyticsData);
        Task SendActivityCompletedAsync();
    }
}
