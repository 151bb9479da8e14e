using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.User;
using UnityEngine;

namespace Sydenor.Backend.AR.Avatar
{
    /// <summary>
    /// Loads the avatar part prefabs from the asset catalog and holds the catalog's preset and
    /// part data.
    /// </summary>
    public interface IAssetInstanceManager
    {
        IEnumerable<string> GetCategories();
        List<PartDetailData> GetCategoryParts(string gender, string category);
        PartDetailData GetPartData(string category, string partId);
        AvatarPresetData GetPresetData(string presetId);
        UserGender GetSetupGender(UserAvatarSetup setup);
        /// <summary>
        /// Returns the setup with the parts of the forced preset in place of its own.
        /// </summary>
        UserAvatarSetup ApplyForcedPreset(UserAvatarSetup setup, int presetId);
        /// <summary>
        /// Applies the forced preset of the setup's gender, if that one is set.
        /// </summary>
        UserAvatarSetup ApplyForcedPreset(UserAvatarSetup setup, int? malePresetId, int? femalePresetId);
        /// <summary>
        /// Loads the prefabs of every part of the setup; false when any of them failed.
        /// </summary>
        Task<bool> LoadPrefabsAsync(UserAvatarSetup setup, bool loadDefaultParts = false, CancellationToken ct = default);
        Task<bool> LoadDefaultPrefabsAsync(CancellationToken ct = default);
        Task<GameObject> LoadPartAsync(string category, string partId, CancellationToken ct = default);
        /// <summary>
        /// Gives the part only when its prefab is already loaded.
        /// </summary>
        bool TryLoadPart(string category, string partId, out GameObject part);
        (GameObject part, Color color) LoadDefaultPart(string gender, string category);
        /// <summary>
        /// Puts every part of the setup on the avatar model, in the part's color.
        /// </summary>
        Task SetupAvatarAsync(global::PeldaRia.AR.ARAvatarSetup avatar, UserAvatarSetup setup, CancellationToken ct = default);
        void UpdateAssetsUnloadingStrategy();
        void UnloadUnusedAssets();
        /// <summary>
        /// Drops every loaded part, used or not; called when the user container is torn down.
        /// </summary>
        void ForceUnloadAll();
    }
}
