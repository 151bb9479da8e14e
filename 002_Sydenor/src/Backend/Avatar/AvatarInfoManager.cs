/*
 * Fetches avatar catalog lists and per-user setups from the server and caches them, and holds the
 * custom garage presets in memory only. Each catalog list is fetched on its first request, through
 * an API operation sent on the service-request queue, and kept in a field until ClearAsync resets
 * it. Setups are cached per uid in a concurrent dictionary. Reads fill that dictionary, and so
 * does a successful save of the current user's setup. Custom presets are guarded by locking the
 * list itself and are handed out only as deep copies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Caliburn.Micro;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// Reads the avatar catalog and user setups through the avatar endpoints and keeps them in
    /// memory until ClearAsync. The custom garage presets have no server endpoint and live here.
    /// </summary>
    public class AvatarInfoManager : IAvatarInfoManager
    {
        private readonly IBffAvatarClient client;
        private readonly ICurrentDateTimeProvider dateTimeProvider;
        /// <summary>
        /// Uid of the signed-in user; the cache key for the current user's setup and for what a
        /// save stores.
        /// </summary>
        private readonly string firebaseUid;
        private readonly ISydenorCacheBuilderFactory cacheBuilderFactory;
        private readonly ConcurrentDictionary<string, UserAvatarSetup> setups = new ConcurrentDictionary<string, UserAvatarSetup>();
        private readonly List<AvatarGaragePresetData> customPresets = new List<AvatarGaragePresetData>();
        private List<AvatarCategoryData> categories;
        private List<AvatarCategoryTypeData> categoryTypes;
        private List<AvatarPresetData> presets;

        public AvatarInfoManager(IBffAvatarClient client, ICurrentDateTimeProvider dateTimeProvider, string firebaseUid,
            ISydenorCacheBuilderFactory cacheBuilderFactory)
        {
            this.client = client;
            this.dateTimeProvider = dateTimeProvider;
            this.firebaseUid = firebaseUid;
            this.cacheBuilderFactory = cacheBuilderFactory;
        }

        /// <summary>
        /// Resolved from the Caliburn.Micro IoC container on each access instead of being injected.
        /// </summary>
        private static IHttpRequestManager RequestManager => IoC.Get<IHttpRequestManager>();

        public async Task<List<AvatarCategoryData>> GetAllAvatarCategoryAsync(CancellationToken ct = default) =>
            categories ??= (await new GetAllCategoriesApiGatewayOperation(ct).SendAsync(RequestManager, QueueId.ServiceRequests))?.Categories;

        public async Task<List<AvatarCategoryTypeData>> GetAvatarCategoryTypesAsync() =>
            categoryTypes ??= (await new GetAvatarCategoryTypesApiGatewayOperation().SendAsync(RequestManager, QueueId.ServiceRequests))?.CategoryTypes;

        public async Task<List<AvatarPresetData>> GetAvatarPresetsAsync() =>
            presets ??= (await new GetAvatarPresetsApiOperation().SendAsync(RequestManager, QueueId.ServiceRequests))?.Presets;

        public Task<UserAvatarSetup> GetCurrentUserAvatarSetupAsync(CancellationToken ct = default) => GetSetupAsync(firebaseUid, ct);

        public async Task<UserAvatarSetup> SetCurrentAvatarSetupAsync(UserAvatarSetup setup)
        {
            // The setup the server returns is what gets cached, not the one passed in. After a
            // null result, the earlier cached setup stays.
            var stored = await new SetUserAvatarSetupApiOperation(setup).SendAsync(RequestManager, QueueId.ServiceRequests);
            if (stored != null)
                setups[firebaseUid] = stored;
            return stored;
        }

        public UserAvatarSetup GetAnyUserAvatarSetup(string firebaseUid) =>
            firebaseUid != null && setups.TryGetValue(firebaseUid, out var setup) ? setup : null;

        public Task<UserAvatarSetup> GetAnyUserAvatarSetupAsync(string firebaseUid) => GetSetupAsync(firebaseUid, default);

        public Task<List<AvatarGaragePresetData>> GetCustomUserAvatarPresetsAsync()
        {
            lock (customPresets)
                return Task.FromResult(customPresets.Select(p => p.DeepCopy()).ToList());
        }

        public Task<string> CreateCustomUserAvatarPreset(string title, List<AvatarPart> parts, string originalPresetId)
        {
            var preset = new AvatarGaragePresetData { Id = Guid.NewGuid().ToString(), Title = title, OriginalPresetId = originalPresetId };
            // Parts are added before the gender is worked out from them, so the gender reflects
            // the final part list.
            preset.AddMissingParts(parts);
            preset.Gender = GenderOf(preset.Parts);
            lock (customPresets)
                customPresets.Add(preset);
            return Task.FromResult(preset.Id);
        }

        public Task UpdateCustomUserAvatarPreset(string id, string title, List<AvatarPart> parts, string originalPresetId)
        {
            lock (customPresets)
            {
                // An unknown id throws KeyNotFoundException here, whereas Delete treats one as a
                // no-op.
                var preset = customPresets.FirstOrDefault(p => p.Id == id)
                             ?? throw new KeyNotFoundException($"No custom avatar preset {id}");
                preset.Title = title;
                preset.OriginalPresetId = originalPresetId;
                // Parts are reset first, so no part of the old version carries over into the new
                // one.
                preset.Parts = new List<AvatarPart>();
                preset.AddMissingParts(parts);
                preset.Gender = GenderOf(preset.Parts);
            }
            return Task.CompletedTask;
        }

        public Task DeleteCustomUserAvatarPreset(string id)
        {
            lock (customPresets)
                customPresets.RemoveAll(p => p.Id == id);
            return Task.CompletedTask;
        }

        public Task ClearAsync()
        {
            // The custom presets are not touched and survive ClearAsync.
            setups.Clear();
            categories = null;
            categoryTypes = null;
            presets = null;
            return Task.CompletedTask;
        }

        // A custom preset is listed for the gender of its parts, as the user's own setup is.
        private static string GenderOf(List<AvatarPart> parts) =>
            IoC.Get<IAssetInstanceManager>()?.GetSetupGender(new UserAvatarSetup { Parts = parts }).ConvertGender();

        private async Task<UserAvatarSetup> GetSetupAsync(string uid, CancellationToken ct)
        {
            // uid must not be null; ConcurrentDictionary.TryGetValue throws ArgumentNullException
            // for a null key.
            if (setups.TryGetValue(uid, out var cached))
                return cached;
            // Only a non-null result is cached, so after a failed fetch the next call asks the
            // server again.
            var setup = await new GetUserAvatarSetupApiOperation(uid, ct).SendAsync(RequestManager, QueueId.ServiceRequests);
            if (setup != null)
                setups[uid] = setup;
            return setup;
        }
    }
}
