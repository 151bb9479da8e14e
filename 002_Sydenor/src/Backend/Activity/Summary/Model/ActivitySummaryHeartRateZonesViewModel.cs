/*
 * Heart-rate version of the zone summary, passing the heart-rate attribute and the user's
 * heart-rate zones to the shared zone base.
 */
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Translation;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryHeartRateZonesViewModel : ActivitySummaryZonesViewModel
    {
        /// <summary>
        /// A static readonly field is set once, when the type is first used, so this label keeps
        /// the language active at that moment.
        /// </summary>
        private static readonly string MaxHeartRateAbbreviation = I18n.Get("ActivitySummaryHeartRateZonesMaxHeartRateAbbreviation");

        public override string Title => I18n.Get("ActivitySummaryHeartRateZonesTitle");
        public override string PrimaryUnit => "bpm";

        public ActivitySummaryHeartRateZonesViewModel(ITrainingActivity activity) : base(activity, SydenorAttribute.HeartRate, activity.UserSnapshot.HearRateZones, MaxHeartRateAbbreviation) { }
    }
}
