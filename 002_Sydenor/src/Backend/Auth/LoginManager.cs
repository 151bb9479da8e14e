/*
 * Runs sign-in in a fixed order. First it gets a token, either from the password grant or from a
 * stored refresh token. It then passes the token to the token service with this manager as its
 * refresh service, loads the profile, gives the profile to feature flags, saves or drops the
 * remember-me data, and configures and starts the user container. Remember-me state lives in three
 * places in UserDao: the refresh token in local settings, the remembered-users list, and the last
 * logged uid. RemoveRememberMe clears all three, while Logout clears only the last uid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Auth.Api;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Auth.OAuth2;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Auth
{
    /// <summary>
    /// Signs a user in with a password or a remembered refresh token. After the token, the
    /// profile is loaded, the feature flags get the user, and the user container is configured
    /// and started; logout tears all of it down again. A remembered user's refresh token is kept in
    /// the user's local settings.
    /// </summary>
    [UsedImplicitly]
    public class LoginManager : ILoginManager, IUserRefreshService
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Passed to the profile load as the number of attempts.
        /// </summary>
        private const int ProfileLoadAttempts = 3;

        private readonly IOAuthTokenService tokenService;
        private readonly IHttpRequestManager requestManager;
        private readonly IOauthTokenOperationDataFactory dataFactory;
        private readonly IUserProfileManager userProfileManager;
        private readonly IFeatureFlagManager featureFlagManager;
        private readonly IUserContainer userContainer;
        private readonly UserDao userDao;

        /// <summary>
        /// Set only after a login has fully succeeded; IsLogged follows it.
        /// </summary>
        public string LoggedUserFirebaseUid { get; private set; }

        public bool IsLogged => LoggedUserFirebaseUid != null;

        public LoginManager(IOAuthTokenService tokenService, IHttpRequestManager requestManager,
            IOauthTokenOperationDataFactory dataFactory, IUserProfileManager userProfileManager,
            IFeatureFlagManager featureFlagManager, IUserContainer userContainer, UserDao userDao)
        {
            this.tokenService = tokenService;
            this.requestManager = requestManager;
            this.dataFactory = dataFactory;
            this.userProfileManager = userProfileManager;
            this.featureFlagManager = featureFlagManager;
            this.userContainer = userContainer;
            this.userDao = userDao;
        }

        public async Task<IUserProfile> LoginLastLoggedUser()
        {
            // Both the last uid and its stored refresh token must exist, otherwise this returns
            // null instead of throwing.
            var firebaseUid = userDao.LastLoggedUserFirebaseUid;
            if (firebaseUid == null || UserSettingsDataHelper.LoadRememberMe(userDao, firebaseUid) == null)
                return null;
            return await LoginUserByFirebaseUid(firebaseUid);
        }

        public async Task<IUserProfile> LoginByPassword(string email, string password, bool rememberMe)
        {
            // Token failures, such as the OAuth2 exceptions, propagate before any login state
            // changes.
            var token = await new PasswordTokenOperation(email, password, dataFactory).SendAsync(requestManager, QueueId.ServiceRequests);
            return await LoginWithToken(token, rememberMe);
        }

        public async Task<IUserProfile> LoginUserByFirebaseUid(string firebaseUid)
        {
            // This throw sits outside the try, so a user who is not remembered does not go through
            // RemoveRememberMe.
            var refreshToken = UserSettingsDataHelper.LoadRememberMe(userDao, firebaseUid)
                               ?? throw new OAuth2InvalidGrantException("NO_REFRESH_TOKEN", $"User {firebaseUid} is not remembered");
            try
            {
                // rememberMe is true, so the refresh token returned by the refresh replaces the
                // stored one.
                return await LoginWithToken(await RefreshTokenAsync(refreshToken, CancellationToken.None), true);
            }
            catch (OAuth2InvalidGrantException)
            {
                // The server no longer takes the remembered token.
                RemoveRememberMe(firebaseUid);
                throw;
            }
        }

        public async Task<bool> CheckUserEmailAsync(string email)
        {
            var response = await new CheckUserEmailApiGatewayOperation(email).SendAsync(requestManager, QueueId.ServiceRequests);
            // A null response counts as "no such email".
            return response?.Exists ?? false;
        }

        public IReadOnlyList<RememberMeUserData> GetRememberedUsers() =>
            userDao.LoadRememberedUsers().Where(u => UserSettingsDataHelper.LoadRememberMe(userDao, u.FirebaseUid) != null).ToList();

        public void RemoveRememberMe(string firebaseUid)
        {
            // Writes only when settings exist, then removes the user from the list and, if needed,
            // clears the last logged uid.
            if (userDao.LoadSettings(firebaseUid) != null)
                UserSettingsDataHelper.SaveRememberMeData(userDao, firebaseUid, null);
            userDao.SaveRememberedUsers(userDao.LoadRememberedUsers().Where(u => u.FirebaseUid != firebaseUid).ToList());
            if (userDao.LastLoggedUserFirebaseUid == firebaseUid)
                userDao.LastLoggedUserFirebaseUid = null;
        }

        /// <summary>
        /// Tears the session down in order: the user containers first, then the tokens, then the
        /// cached profile and the stored uid.
        /// </summary>
        public void Logout()
        {
            Log.Info("Logout of {FirebaseUid}", LoggedUserFirebaseUid);
            userContainer.LogoutAll();
            userContainer.RemoveAll();
            tokenService.Clear();
            userProfileManager.ClearCachedDataAsync();
            LoggedUserFirebaseUid = null;
            // Clearing the last uid makes LoginLastLoggedUser return null at the next start, while
            // the remember-me data itself stays.
            userDao.LastLoggedUserFirebaseUid = null;
        }

        /// <summary>
        /// Used both by the remember-me login and by the token service, through
        /// IUserRefreshService.
        /// </summary>
        public Task<OAuth2Token> RefreshTokenAsync(string refreshToken, CancellationToken ct) =>
            new RefreshTokenOperation(refreshToken, dataFactory, ct).SendAsync(requestManager, QueueId.ServiceRequests);

        private async Task<IUserProfile> LoginWithToken(OAuth2Token token, bool rememberMe)
        {
            // A new login first tears down a configured container, so two users never share it.
            if (userContainer.IsConfigured)
                Logout();

            // The token service is set up with the token, and with this manager for later
            // refreshes, before any user data is loaded.
            tokenService.Init(token, this);
            try
            {
                var user = await userProfileManager.InitAsync(ProfileLoadAttempts)
                           ?? throw new InvalidOperationException("The user profile could not be loaded");
                await featureFlagManager.InitAsync(user);
                // Before the container's settings manager reads the user's local settings, which it keeps and saves again.
                if (rememberMe)
                    Remember(user, tokenService.RefreshToken);
                else
                    RemoveRememberMe(user.FirebaseUid);
                // Once Configure has run, IsConfigured makes any later login log this user out
                // first.
                userContainer.Configure(user, featureFlagManager);
                userContainer.Init();

                // The uid is set last, so IsLogged turns true only after every step above has
                // succeeded.
                LoggedUserFirebaseUid = user.FirebaseUid;
                userDao.LastLoggedUserFirebaseUid = user.FirebaseUid;
                Log.Info("User {FirebaseUid} logged in", user.FirebaseUid);
                return user;
            }
            catch
            {
                // Any failure drops the tokens and rethrows, leaving LoggedUserFirebaseUid
                // unchanged.
                tokenService.Clear();
                throw;
            }
        }

        private void Remember(IUserProfile user, string refreshToken)
        {
            // Creates bare settings for the user, so SaveRememberMeData has a record to write
            // into.
            if (userDao.LoadSettings(user.FirebaseUid) == null)
                userDao.SaveSettings(new UserSettingsDataLocal { FirebaseUid = user.FirebaseUid });
            UserSettingsDataHelper.SaveRememberMeData(userDao, user.FirebaseUid, refreshToken);

            // Moves this user to the front. Example: the list [B, A] becomes [A, B] when A signs
            // in.
            var users = userDao.LoadRememberedUsers().Where(u => u.FirebaseUid != user.FirebaseUid).ToList();
            users.Insert(0, new RememberMeUserData
            {
                FirebaseUid = user.FirebaseUid,
                Email = user.Email,
                Username = user.Username,
                AccountSet = user.AccountSet,
                AvatarUrl = user.ProfileImageUrl,
                JerseyColor = user.UserColor
            });
            userDao.SaveRememberedUsers(users);
        }
    }
}
