/*
 * Gender values, serialized as the lowercase strings given in their EnumMember attributes.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.User
{
    public enum UserGender
    {
        [EnumMember(Value = "male")] 
        Male,
        [EnumMember(Value = "female")] 
        Female
    }
}
