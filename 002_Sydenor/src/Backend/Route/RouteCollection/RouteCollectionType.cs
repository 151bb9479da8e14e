/*
 * Under a serializer that honours EnumMember, Unfinished is written as "continue-riding"; the
 * other members keep their names.
 */
using System.Runtime.Serialization;

namespace Sydenor.Backend.Route.RouteCollection
{
    public enum RouteCollectionType
    {
        Unknown = 0,
        Favourite = 1,
        Created = 2,
        Global = 3,
        [EnumMember(Value = "continue-riding")]
        Unfinished = 4,
        Downloaded = 5,
        Challenge = 6,
    }
}
