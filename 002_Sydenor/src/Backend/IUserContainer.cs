using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend
{
    /// <summary>
    /// The per-user services: configured after login, torn down by LogoutAll and RemoveAll.
    /// </summary>
    public interface IUserContainer
    {
        bool IsConfigured { get; }

        void AddHandlers(SimpleContainer container);

        void Configure(IUserProfile user, IFeatureFlagManager featureFlagManager);

        void Init();

        T Get<T>();

        void LogoutAll();

        void RemoveAll();
    }

    /// <summary>
    /// A service whose data must be loaded before the user's dashboard opens.
    /// </summary>
    public interface IUserMandatoryDataLoader
    {
        bool MandatoryDataReady { get; }

        Task<bool> MandatoryDataInit(CancellationToken ct);
    }

    /// <summary>
    /// A service that loads its data after login; with WaitForDataInit the load is awaited.
    /// </summary>
    public interface IUserDataLoader
    {
        bool WaitForDataInit { get; }

        Task DataInit(CancellationToken ct);
    }
}
