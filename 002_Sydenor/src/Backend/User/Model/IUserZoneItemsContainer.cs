/*
 * A set of zones of one ZoneType, whose GetZone method maps a double value to an int.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.User.Model
{
    public interface IUserZoneItemsContainer
    {
        ZoneType            Type { get; }
        IUserZoneItem[]      Items { get; }
        int                     Count { get; }
        List<int> GetZoneItemsValue();
        int GetZone(double value);
    }
}
