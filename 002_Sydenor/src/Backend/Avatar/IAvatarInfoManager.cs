using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// Avatar catalog data, the avatar setups of the current and of other users, and the current
    /// user's custom garage presets.
    /// </summary>
    public interface IAvatarInfoManager
    {
        Task<List<AvatarCategoryData>> GetAllAvatarCategoryAsync(CancellationToken ct = default);
        Task<List<AvatarCategoryTypeData>> GetAvatarCategoryTypesAsync();
        Task<List<AvatarPresetData>> GetAvatarPresetsAsync();
        Task<UserAvatarSetup> GetCurrentUserAvatarSetupAsync(CancellationToken ct = default);
        /// <summary>
        /// Saves the setup as the current user's and returns the setup the server stored.
        /// </summary>
        Task<UserAvatarSetup> SetCurrentAvatarSetupAsync(UserAvatarSetup setup);
        /// <summary>
        /// Synchronous read of the cached setup of any user; null when not cached.
        /// </summary>
        UserAvatarSetup GetAnyUserAvatarSetup(string firebaseUid);
        Task<UserAvatarSetup> GetAnyUserAvatarSetupAsync(string firebaseUid);
        Task<List<AvatarGaragePresetData>> GetCustomUserAvatarPresetsAsync();
        /// <summary>
        /// Returns the id the server gives the new preset.
        /// </summary>
        Task<string> CreateCustomUserAvatarPreset(string title, List<AvatarPart> parts, string originalPresetId);
        Task UpdateCustomUserAvatarPreset(string id, string title, List<AvatarPart> parts, string originalPresetId);
        Task DeleteCustomUserAvatarPreset(string id);
        /// <summary>
        /// Drops the cached data so the next query fetches it again.
        /// </summary>
        Task ClearAsync();
    }
}
