/*
 * EnumMember sets camelCase wire names; MyPersonalBest goes out as "personalBest", which differs
 * from its member name.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Route.VirtualPartner
{
    public enum VirtualRiderType
    {
        [EnumMember(Value = "anotherPerson")]
        AnotherPerson = 0,
        [EnumMember(Value = "personalBest")]
        MyPersonalBest = 1,
        [EnumMember(Value = "virtualLeader")]
        VirtualLeader = 2,
        [EnumMember(Value = "sydenorVirtualPartner")]
        SydenorVirtualPartner = 3,
    }
}
