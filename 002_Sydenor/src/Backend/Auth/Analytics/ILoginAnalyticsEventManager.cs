/*
 * Reports sign-in outcomes to analytics. A success carries the auth type and the loaded profile,
 * and a failure carries the auth type and an optional reason.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Auth.Model;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.Auth.Analytics
{
    /// <summary>
    /// Analytics events of sign-in.
    /// </summary>
    public interface ILoginAnalyticsEventManager
    {
        Task SendLoginSucceededAsync(AuthType authType, IUserProfile userData);
        /// <summary>
        /// The reason defaults to null when the caller gives none.
        /// </summary>
        Task SendLoginFailedAsync(AuthType authType, string reason = null);
    }
}
