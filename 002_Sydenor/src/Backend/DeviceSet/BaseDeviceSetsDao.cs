/*
 * Loads, saves and deletes a single device-set record stored as JSON under a key that each
 * subclass supplies through GetBikeKey; Save rejects null before writing.
 */
using System;
using Sydenor.Backend.Storage;

namespace Sydenor.Backend.DeviceSet
{
    public abstract class BaseDeviceSetsDao : BaseDao, IDeviceSetsDao
    {
        protected BaseDeviceSetsDao(IStorageManager storage = null) : base(storage)
        {
        }

        public DeviceSetData Load()
        {
            return storage.LoadJson<DeviceSetData>(GetBikeKey());
        }

        public void Save(DeviceSetData deviceSets)
        {
            if (deviceSets == null)
            {
                throw new ArgumentNullException(nameof(deviceSets));
            }

            storage.SaveJson(GetBikeKey(), deviceSets);
        }

        public override void RemoveAll()
        {
            storage.Delete(GetBikeKey());
        }

        protected abstract string GetBikeKey();
    }
}
