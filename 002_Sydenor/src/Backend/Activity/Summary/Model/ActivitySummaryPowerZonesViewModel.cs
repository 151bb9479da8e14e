/*
 * Power version of the zone summary. It builds on the shared zone base with the power attribute
 * and the user's power zones, then adds a watts-per-kilogram average when the zones are valid.
 */
using NLog;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Translation;
using PeldaRia.Logging;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryPowerZonesViewModel : ActivitySummaryZonesViewModel
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public override string Title => I18n.Get("ActivitySummaryPowerZonesTitle");
        public override string PrimaryUnit => "W";

        public ActivitySummaryPowerZonesViewModel(ITrainingActivity activity) : base(activity, SydenorAttribute.Power, activity.UserSnapshot.PowerZones, "FTP")
        {
            // When the base reports invalid zones, a warning is logged and the secondary unit and
            // value stay unset.
            if (Invalid)
            {
                Log.Warn("Power zones are invalid on summary creation [TrainingSession: {Session}]", activity.TrainingSessionId);
                return;
            }

            SecondaryUnit = "W/kg";
            // Example: a 210 W average at 70 kg gives 3.0 W/kg. A weight of zero or below gives
            // null rather than a division.
            SecondaryAvgValue = activity.UserSnapshot.WeightInKg > 0 ? PrimaryAvgValue / activity.UserSnapshot.WeightInKg : null;
        }
    }
}
