/*
 * Loads and caches the signed-in user's profile and training zones, sends profile changes, and
 * looks up other users. The profile stays in user and the zones in zones until
 * ClearCachedDataAsync runs. Public profiles are cached by uid in a ConcurrentDictionary. Every
 * server call is an API operation sent on QueueId.Main. A change is built by a caller's callback
 * and sent without waiting. The server's answer then replaces user, and UserDataChangedMessage is
 * published.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.User.Model;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.User.Basic
{
    /// <summary>
    /// The signed-in user's profile and zones from the back end, kept in memory until logout, and
    /// other users' public profiles. A change goes to the server, and the answer replaces the
    /// cached profile.
    /// </summary>
    [UsedImplicitly]
    public class BasicUserProfileManager : IUserProfileManager
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(2);

        private readonly IHttpRequestManager requestManager;
        private readonly IEventAggregator messenger;
        private readonly ConcurrentDictionary<string, IPublicUserProfile> publicProfiles = new ConcurrentDictionary<string, IPublicUserProfile>();
        private UserProfileData user;
        private UserZonesContainer zones;

        public BasicUserProfileManager(IHttpRequestManager requestManager, IEventAggregator messenger)
        {
            this.requestManager = requestManager;
            this.messenger = messenger;
        }

        public IUserProfile GetUser() => user;

        public async Task<IUserProfile> GetUserAsync(bool force = false, CancellationToken ct = default)
        {
            // Without force, a profile that is already loaded is returned with no request. The
            // first load and every forced load query the server.
            if (user != null && !force)
                return user;
            user = await new GetUserProfileApiOperation(ct).SendAsync(requestManager, QueueId.Main);
            // Only a forced refresh announces the new profile, so a first unforced load publishes
            // nothing.
            if (force)
                messenger?.PublishOnUIThread(new UserRefreshedMessage(user));
            return user;
        }

        public async Task<IUserProfile> InitAsync(int attempts = 1)
        {
            // With attempts = 3, a failure on try 1 or 2 is logged and retried after RetryDelay of
            // 2 seconds. On the third failure, or on any OAuth2Exception, the exception filter is
            // false and the exception propagates. An attempts value of 1 or less means a single
            // try.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    var profile = await GetUserAsync(true);
                    // Zone loading catches its own errors, so a zones failure never causes a retry
                    // and never fails the init.
                    await TryLoadZonesAsync(CancellationToken.None);
                    return profile;
                }
                catch (Exception e) when (attempt < attempts && !(e is Auth.OAuth2.OAuth2Exception))
                {
                    Log.Warn(e, "Loading the user profile failed ({Attempt}/{Attempts}): {Message}", attempt, attempts, e.Message);
                    await Task.Delay(RetryDelay);
                }
            }
        }

        public void Save(Action<IUserProfileUpdater> dataActions) =>
            SaveIf(u =>
            {
                dataActions(u);
                return true;
            });

        public void SaveIf(Func<IUserProfileUpdater, bool> dataActionsFunc)
        {
            var update = new UserProfileUpdateContractBuilder();
            // Nothing is sent when the callback returns false or sets no field, because Done is
            // false when every field is null.
            if (!dataActionsFunc(update) || !update.Done())
                return;
            // The update is started but not awaited, so SaveIf returns before the server answers
            // and user is replaced later.
            UpdateAsync(update).AsyncCall();
        }

        public async Task<List<IPublicUserProfile>> SearchUser(string userName, CancellationToken ct = default)
        {
            var found = await new SearchUsersApiOperation(userName, ct).SendAsync(requestManager, QueueId.Main);
            // A null answer becomes an empty list.
            return found?.Cast<IPublicUserProfile>().ToList() ?? new List<IPublicUserProfile>();
        }

        /// <summary>
        /// A null uid returns null without touching the ConcurrentDictionary, which rejects null
        /// keys.
        /// </summary>
        public IPublicUserProfile GetByUid(string firebaseUid) =>
            firebaseUid != null && publicProfiles.TryGetValue(firebaseUid, out var profile) ? profile : null;

        public async Task<IPublicUserProfile> GetByUidAsync(string firebaseUid)
        {
            var cached = GetByUid(firebaseUid);
            if (cached != null)
                return cached;
            var profile = await new GetPublicUserProfileApiOperation(firebaseUid).SendAsync(requestManager, QueueId.Main);
            // Only found profiles are cached. A null answer is requested again on the next call.
            if (profile != null)
                publicProfiles[firebaseUid] = profile;
            return profile;
        }

        public Task ClearCachedDataAsync()
        {
            user = null;
            zones = null;
            publicProfiles.Clear();
            return Task.CompletedTask;
        }

        public Task<int> GetEstimatedUserFtpAsync(CancellationToken ct = default) =>
            new EstimateUserFtpApiOperation(ct).SendAsync(requestManager, QueueId.Main);

        public async Task ResetUserFtpAsync(CancellationToken ct = default)
        {
            // After the reset, the profile is fetched again with force, which publishes
            // UserRefreshedMessage, and then the zones are reloaded. Both caches then hold what
            // the server returns after the reset.
            await new ResetUserFtpApiOperation(ct).SendAsync(requestManager, QueueId.Main);
            await GetUserAsync(true, ct);
            await TryLoadZonesAsync(ct);
        }

        public async Task<IUserZonesContainer> GetUserZonesAsync(CancellationToken ct = default)
        {
            // If loading fails, zones stays null and null is returned. The next call tries again.
            if (zones == null)
                await TryLoadZonesAsync(ct);
            return zones;
        }

        public IUserZonesContainer GetUserZones() => zones;

        private async Task UpdateAsync(UserProfileUpdateContractBuilder update)
        {
            var updated = await new UpdateUserProfileApiOperation(update).SendAsync(requestManager, QueueId.Main);
            // A null answer falls back to a forced fetch, which assigns user itself. This line
            // then stores the same profile again.
            user = updated ?? (UserProfileData)await GetUserAsync(true);
            // Only an FTP or weight change reloads the zones. Other fields leave the cached zones
            // as they are.
            if (update.Ftp != null || update.Weight != null)
                await TryLoadZonesAsync(CancellationToken.None);
            messenger?.PublishOnUIThread(new UserDataChangedMessage(user));
        }

        private async Task TryLoadZonesAsync(CancellationToken ct)
        {
            try
            {
                var data = await new GetUserZonesApiOperation(ct).SendAsync(requestManager, QueueId.Main);
                // A null answer stores an empty zone list, so zones is non-null after any
                // successful request.
                zones = new UserZonesContainer { Zones = data ?? new UserZoneItemsContainer[0] };
            }
            catch (Exception e)
            {
                // On failure, zones keeps its previous value, which is null before the first
                // successful load.
                Log.Warn(e, "Loading the user zones failed: {Message}", e.Message);
            }
        }
    }
}
