/*
 * Contract for initializing Unity Services authentication, reporting success as a bool, and
 * querying the sign-in state.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.UnityCloudServices
{
    public interface IUnityServicesAuthenticationProvider
    {
        Task<bool> InitAsync();
        bool IsSignedIn { get; }
    }
}
