// Stand-in for the Unity Gaming Services sign-in (a sign-in service, not rebuilt): it signs in nothing.
using System.Threading.Tasks;
using Sydenor.Backend.Auth.AuthService;

namespace Sydenor.Backend.UnityCloudServices
{
    public class UnityServicesAuthenticationManager : IUnityServicesAuthenticationProvider
    {
        private readonly IOAuthTokenProvider authTokenProvider;

        public UnityServicesAuthenticationManager(IOAuthTokenProvider authTokenProvider)
        {
            this.authTokenProvider = authTokenProvider;
        }

        public bool IsSignedIn => false;

        public Task<bool> InitAsync() => Task.FromResult(false);
    }
}
