/*
 * Training plan tag holding an id, a name and a color string that is parsed on every read of
 * Color.
 */
using ArApp.Bff.Model.Response;
using NLog;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.Backend.TrainingPlan.Model
{
    public class TrainingPlanTag
    {
        private readonly string colorString;
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public TrainingPlanTag(TrainingPlanTagContractData container)
        {
            Id = container.Id;
            Name = container.Name;
            colorString = container.ColorString;
        }

        public int Id { get; }
        public string Name { get; }

        public Color Color
        {
            get
            {
                try
                {
                    // The string is parsed again on each access, and the result is not cached.
                    return Utils.ColorUtils.FromHex(colorString);
                }
                catch (System.Exception ex)
                {
                    // Any parse failure is logged with the raw string, and the tag falls back to
                    // white, so a bad color never throws out of this property.
                    Log.Warn(ex,"Tag Color not matched required #rgb format.Passed value {Color}", colorString);
                    return Color.white;
                }
            }
        }
    }
}
