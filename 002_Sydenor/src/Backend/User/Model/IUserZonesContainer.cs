/*
 * Holds zone sets for several zone types, with lookup and an existence check by ZoneType.
 */
namespace Sydenor.Backend.User.Model
{
    public interface IUserZonesContainer
    {
        IUserZoneItemsContainer[]      Zones { get; }
        IUserZoneItemsContainer GetZone(ZoneType type);
        bool HasZone(ZoneType type);
    }
}
