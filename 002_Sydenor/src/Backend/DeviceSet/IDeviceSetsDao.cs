/*
 * Loads and saves all stored device set data as one object.
 */
namespace Sydenor.Backend.DeviceSet
{
    public interface IDeviceSetsDao
    {
        DeviceSetData Load();

        void Save(DeviceSetData deviceSets);
    }
}
