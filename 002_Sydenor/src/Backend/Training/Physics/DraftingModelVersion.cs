/*
 * Drafting model version; its only member, V2, serializes as draftingModelV2.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Training.Physics
{
    public enum DraftingModelVersion
    {
        [EnumMember(Value = "draftingModelV2")]
        V2,
    }
}
