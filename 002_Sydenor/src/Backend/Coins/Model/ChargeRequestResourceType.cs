/*
 * Resource kinds for a charge request, with the lowercase wire names given by EnumMember.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Coins.Model
{
    public enum ChargeRequestResourceType
    {
        [EnumMember(Value = "part")]
        Part,
        
        [EnumMember(Value = "preset")]
        Preset
    }
}
