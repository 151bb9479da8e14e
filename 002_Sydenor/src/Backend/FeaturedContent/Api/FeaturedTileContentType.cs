/*
 * Kinds of content in a featured tile, with wire names given by EnumMember. Unknown carries no
 * EnumMember value.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.FeaturedContent.Api
{
    public enum FeaturedTileContentType
    {
        [EnumMember(Value = "route")]
        Route,
        [EnumMember(Value = "event")]
        Event,
        [EnumMember(Value = "workout")]
        Workout, 
        [EnumMember(Value = "trainingPlan")]
        TrainingPlan,
        Unknown
    }
}
