// The part prefabs come from the Unity asset bundles (engine art, not rebuilt): each loaded part is a blank placeholder object named by its id.
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Api;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using UnityEngine;

namespace Sydenor.Backend.AR.Avatar
{
    /// <summary>
    /// Holds the avatar part and preset catalog, fetched once over HTTP, plus a cache of loaded
    /// part objects keyed by category and part id. Every load path first ensures the catalog. A
    /// part the catalog lists is created as a new GameObject named by its id and cached; a part it
    /// does not list yields null.
    /// </summary>
    public class AssetInstanceManager : IAssetInstanceManager
    {
        private readonly IAvatarAssetManager avatarAssetManager;
        private readonly IFeatureFlagManager featureFlagManager;
        private readonly IHttpRequestManager httpRequestManager;
        private readonly IMetricManager metricManager;
        /// <summary>
        /// Entries can point at objects destroyed elsewhere. Unity's overloaded null comparison
        /// makes those test as null, which TryLoadPart and UnloadUnusedAssets rely on.
        /// </summary>
        private readonly Dictionary<(string category, string partId), GameObject> loaded = new Dictionary<(string, string), GameObject>();
        private List<PartDetailData> parts = new List<PartDetailData>();
        private List<AvatarPresetData> presets = new List<AvatarPresetData>();
        /// <summary>
        /// Set only when both catalog requests succeed, so a failed load is tried again on the next
        /// call.
        /// </summary>
        private bool catalogLoaded;

        public AssetInstanceManager(IAvatarAssetManager avatarAssetManager, IFeatureFlagManager featureFlagManager,
            IHttpRequestManager httpRequestManager, IMetricManager metricManager)
        {
            this.avatarAssetManager = avatarAssetManager;
            this.featureFlagManager = featureFlagManager;
            this.httpRequestManager = httpRequestManager;
            this.metricManager = metricManager;
        }

        public IEnumerable<string> GetCategories() => parts.Select(p => p.Category).Distinct();

        /// <summary>
        /// A null gender argument matches every part, and a part without a gender matches every
        /// gender.
        /// </summary>
        public List<PartDetailData> GetCategoryParts(string gender, string category) =>
            parts.Where(p => p.Category == category && (gender == null || p.Gender == null || p.Gender == gender)).ToList();

        /// <summary>
        /// A null category matches any category; the first part with the id wins.
        /// </summary>
        public PartDetailData GetPartData(string category, string partId) =>
            parts.FirstOrDefault(p => p.Id == partId && (category == null || p.Category == category));

        public AvatarPresetData GetPresetData(string presetId) => presets.FirstOrDefault(p => p.Id == presetId);

        /// <summary>
        /// The body part's gender wins. If the setup has no body part, or that part has no gender,
        /// the first gendered part is used instead; a null setup passes null to ConvertGender.
        /// </summary>
        public UserGender GetSetupGender(UserAvatarSetup setup)
        {
            var gendered = setup?.Parts.Select(p => GetPartData(p.Category, p.Id)?.Gender).Where(g => g != null).ToList();
            var body = setup?.Parts.FirstOrDefault(p => UserAvatarSetup.BodyCategories.Contains(p.Category));
            return (GetPartData(body?.Category, body?.Id)?.Gender ?? gendered?.FirstOrDefault()).ConvertGender();
        }

        public UserAvatarSetup ApplyForcedPreset(UserAvatarSetup setup, int presetId)
        {
            // Preset ids are compared as text, so 12 looks up the preset whose id is "12".
            var preset = GetPresetData(presetId.ToString());
            // A null setup or an unknown preset returns the setup unchanged. Otherwise the setup's
            // own parts are discarded and replaced by DeepCopy results of the preset's parts.
            if (setup == null || preset == null)
                return setup;
            return new UserAvatarSetup { PresetId = preset.Id, Parts = preset.Parts.Select(p => p.DeepCopy()).ToList() };
        }

        public UserAvatarSetup ApplyForcedPreset(UserAvatarSetup setup, int? malePresetId, int? femalePresetId)
        {
            // Female selects the female id and any other gender the male id; a null id leaves the
            // setup as it is.
            var presetId = GetSetupGender(setup) == UserGender.Female ? femalePresetId : malePresetId;
            return presetId.HasValue ? ApplyForcedPreset(setup, presetId.Value) : setup;
        }

        public async Task<bool> LoadPrefabsAsync(UserAvatarSetup setup, bool loadDefaultParts = false, CancellationToken ct = default)
        {
            // Stops at the first failure; parts loaded before it stay cached.
            if (!await LoadCatalogAsync(ct))
                return false;
            if (loadDefaultParts && !await LoadDefaultPrefabsAsync(ct))
                return false;
            foreach (var part in setup?.Parts ?? new List<AvatarPart>())
                if (await LoadPartAsync(part.Category, part.Id, ct) == null)
                    return false;
            return true;
        }

        public async Task<bool> LoadDefaultPrefabsAsync(CancellationToken ct = default)
        {
            if (!await LoadCatalogAsync(ct))
                return false;
            // For male, then female, the first part of each category is loaded. A null result is
            // ignored, so once the catalog loads this always returns true.
            foreach (var gender in new[] { UserGender.Male, UserGender.Female })
            foreach (var category in GetCategories().ToList())
            {
                var part = GetCategoryParts(gender.ConvertGender(), category).FirstOrDefault();
                if (part != null)
                    await LoadPartAsync(category, part.Id, ct);
            }
            return true;
        }

        public async Task<GameObject> LoadPartAsync(string category, string partId, CancellationToken ct = default)
        {
            // A cache hit returns without touching the catalog or the token.
            if (TryLoadPart(category, partId, out var part))
                return part;
            // The catalog result is ignored here. After a failed load the part list is empty, so
            // the lookup below returns null.
            await LoadCatalogAsync(ct);
            ct.ThrowIfCancellationRequested();
            if (GetPartData(category, partId) == null)
                return null;
            // Cached under the requested category, which may be null, so (null, id) and (category,
            // id) are separate entries for the same part.
            return loaded[(category, partId)] = new GameObject(partId);
        }

        public bool TryLoadPart(string category, string partId, out GameObject part) =>
            loaded.TryGetValue((category, partId), out part) && part != null;

        /// <summary>
        /// Returns only parts already loaded and never loads one. The color is the first listed hex
        /// value, or white.
        /// </summary>
        public (GameObject part, Color color) LoadDefaultPart(string gender, string category)
        {
            var data = GetCategoryParts(gender, category).FirstOrDefault();
            if (data == null || !TryLoadPart(category, data.Id, out var part))
                return (null, Color.white);
            var hex = data.AvailableColors?.Colors.FirstOrDefault();
            return (part, hex == null ? Color.white : hex.FromHex());
        }

        /// <summary>
        /// Parts the catalog does not list are skipped, and an empty color becomes white.
        /// </summary>
        public async Task SetupAvatarAsync(global::PeldaRia.AR.ARAvatarSetup avatar, UserAvatarSetup setup, CancellationToken ct = default)
        {
            foreach (var part in setup?.Parts ?? new List<AvatarPart>())
            {
                var prefab = await LoadPartAsync(part.Category, part.Id, ct);
                if (prefab != null)
                    avatar.SetupExistingPart(prefab, part.Category, string.IsNullOrEmpty(part.Color) ? Color.white : part.Color.FromHex());
            }
        }

        // Placeholders hold no asset memory, so there is no unloading strategy to choose.
        public void UpdateAssetsUnloadingStrategy()
        {
        }

        /// <summary>
        /// Drops cache entries whose objects were destroyed elsewhere; live objects stay.
        /// </summary>
        public void UnloadUnusedAssets()
        {
            foreach (var key in loaded.Where(p => p.Value == null).Select(p => p.Key).ToList())
                loaded.Remove(key);
        }

        /// <summary>
        /// The catalog stays loaded; only the part objects are destroyed and forgotten.
        /// </summary>
        public void ForceUnloadAll()
        {
            foreach (var part in loaded.Values.Where(p => p != null))
                Object.Destroy(part);
            loaded.Clear();
        }

        /// <summary>
        /// Both requests must succeed. If either returns null, neither list is kept and false is
        /// returned.
        /// </summary>
        private async Task<bool> LoadCatalogAsync(CancellationToken ct)
        {
            if (catalogLoaded)
                return true;
            var allParts = await new GetAllAvatarPartsApiOperation(ct).SendAsync(httpRequestManager, QueueId.ServiceRequests);
            var allPresets = await new GetAvatarPresetsApiOperation(ct).SendAsync(httpRequestManager, QueueId.ServiceRequests);
            if (allParts == null || allPresets == null)
                return false;
            parts = allParts.Parts;
            presets = allPresets.Presets;
            return catalogLoaded = true;
        }
    }
}
