/*
 * Builds the parameters of the "new_ftp_estimated" analytics event. Each With method writes one
 * named parameter into the inherited DataCollector and returns the same instance, so a caller can
 * chain current FTP, new estimate, auto-estimation mode and action before the event is used.
 */
using JetBrains.Annotations;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Model;

namespace Sydenor.UI.Training.Analytics
{
    [UsedImplicitly]
    public class NewFtpEstimatedAnalyticsEventDataCollector : BaseGenericAnalyticsEventDataCollector
    {
        public NewFtpEstimatedAnalyticsEventDataCollector WithAutoEstimatedFtpMode(bool autoEstimatedFtpMode)
        {
            DataCollector.WithParameterValue("has_auto_ftp_estimation_mode", autoEstimatedFtpMode);
            return this;
        }

        public NewFtpEstimatedAnalyticsEventDataCollector WithCurrentFtp(double currentFtp)
        {
            DataCollector.WithParameterValue("current_ftp", currentFtp);
            return this;
        }

        public NewFtpEstimatedAnalyticsEventDataCollector WithNewEstimatedFtp(double newFtp)
        {
            DataCollector.WithParameterValue("new_estimated_ftp", newFtp);
            return this;
        }

        public NewFtpEstimatedAnalyticsEventDataCollector WithAction(NewFtpEstimatedAnalyticsActionType actionType)
        {
            // The action enum goes through ToAnalyticValue, so the enum's analytic form is
            // recorded, not its C# name.
            DataCollector.WithParameterValue("action_type", actionType.ToAnalyticValue());
            return this;
        }

        /// <summary>
        /// The parameter keys above are fixed strings paired with this event name, so renaming one
        /// changes the recorded key.
        /// </summary>
        public override string EventName => "new_ftp_estimated";
    }
}
