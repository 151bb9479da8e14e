using Sydenor.Backend.Storage;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// The signed-in user's paired devices.
    /// </summary>
    public class UserDeviceSetsDao : BaseDeviceSetsDao
    {
        private readonly string firebaseUid;

        public UserDeviceSetsDao(string firebaseUid, IStorageManager storage = null) : base(storage)
        {
            this.firebaseUid = firebaseUid;
        }

        protected override string GetBikeKey() => StorageManager.CreateUserKey(firebaseUid, "bike");
    }

    /// <summary>
    /// The devices paired on this device for every user.
    /// </summary>
    public class GlobalDeviceSetsDao : BaseDeviceSetsDao
    {
        public GlobalDeviceSetsDao() : base(null)
        {
        }

        protected override string GetBikeKey() => StorageManager.CreateKey("global", "bike");
    }
}
