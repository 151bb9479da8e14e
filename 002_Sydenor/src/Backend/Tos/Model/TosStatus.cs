/*
 * Terms-of-service status, serialized through EnumMember as the lowercase strings latest, new,
 * waiting and expired.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Tos.Model
{
    public enum TosStatus
    {
        [EnumMember(Value = "latest")] Latest,
        [EnumMember(Value = "new")] New,
        [EnumMember(Value = "waiting")] Waiting,
        [EnumMember(Value = "expired")] Expired
    }
}
