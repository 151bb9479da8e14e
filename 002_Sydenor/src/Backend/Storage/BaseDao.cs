using Caliburn.Micro;

namespace Sydenor.Backend.Storage
{
    /// <summary>
    /// A DAO given no storage uses the app's registered IStorageManager.
    /// </summary>
    public abstract class BaseDao
    {
        protected readonly IStorageManager storage;

        protected BaseDao(IStorageManager storage)
        {
            this.storage = storage ?? IoC.Get<IStorageManager>();
        }

        public abstract void RemoveAll();
    }
}
