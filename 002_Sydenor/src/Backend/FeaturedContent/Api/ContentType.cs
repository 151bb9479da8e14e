/*
 * Lists the content kinds with their JSON string values; Unknown carries no EnumMember string and
 * is the deserializer's starting value.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.FeaturedContent.Api
{
    public enum ContentType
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
