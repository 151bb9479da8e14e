using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.Auth
{
    public interface ILoginManager
    {
        bool IsLogged { get; }

        string LoggedUserFirebaseUid { get; }

        /// <summary>
        /// null when no user stayed logged in or the user is not remembered.
        /// </summary>
        Task<IUserProfile> LoginLastLoggedUser();

        Task<IUserProfile> LoginByPassword(string email, string password, bool rememberMe);

        Task<IUserProfile> LoginUserByFirebaseUid(string firebaseUid);

        Task<bool> CheckUserEmailAsync(string email);

        IReadOnlyList<RememberMeUserData> GetRememberedUsers();

        void RemoveRememberMe(string firebaseUid);

        void Logout();
    }
}
