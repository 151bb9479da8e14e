using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.Backend.Avatar
{
    /// <summary>
    /// Manager for user avatar data.
    /// </summary>
    public interface IUserAvatarManager
    {
        Task<List<AvatarPartItem>> GetUserCategoryPartsAsync(string category);
        /// <summary>
        /// Returns parts from the selected category that are not yet owned by the user but are purchasable.
        /// The result does not contain parts owned by the user.
        /// </summary>
        /// <param name="category">Category of requested parts.</param>
        /// <returns>List of the parts that are not yet owned by the user.</returns>
        Task<List<AvatarPartItem>> GetUserCategoryPurchasableParts(string category);
        Task<List<AvatarGenderItem>> GetAllGendersAsync();
        Task<AvatarGenderItem> GetUserAvatarGenderAsync();
        Task<AvatarGenderItem> GetGenderFromAvatarSetup(UserAvatarSetup avatarSetup);
        Task<UserAvatarPartItem> GetCurrentSetupPartAsync(string category);
        UserAvatarPartItem GetPartFromAvatarSetup(string category, UserAvatarSetup setup);
        /// <summary>
        /// Saves and returns the current avatar setup.
        /// </summary>
        /// <param name="changeValuesFunc">Builder use to modify the returned setup before submitting.</param>
        Task<UserAvatarSetup> SaveAndGetCurrentAvatarSetupAsync(System.Action<UserAvatarSetupBuilder> changeValuesFunc);
        Task<UserAvatarSetupBuilder> GetAvatarSetupBuilderAsync();
        /// <summary>
        /// Synchronous read of the current setup for callers that cannot await.
        /// </summary>
        UserAvatarSetup GetCurrentUserAvatarSetup();
        Task<UserAvatarSetup> GetCurrentUserAvatarSetupAsync();
        Task<List<AvatarPresetData>> GetUserAvatarPresets();
        Task<AvatarPresetData> GetDefaultPresetForGender(string gender);
        Task<List<UserAvatarPartItem>> GetCurrentUserAvatarSetupPartsAsync();
        Task<List<string>> GetColorableCategoriesInCurrentUserSetup();
        Task<AvatarPartItem> GetAvatarPartItemById(string itemId);
        Task<AvatarPresetData> GetPresetById(string presetId);
        /// <summary>
        /// The same part id can resolve to a different part for each gender, so the gender must be
        /// passed.
        /// </summary>
        Task<AvatarPart> GetAvatarPartForGender(string partId, AvatarGenderItem gender);
        /// <summary>
        /// Changes the current setup to road bike or gravel bike if not already
        /// </summary>
        Task ToggleBike();
        /// <summary>
        /// Is used to find out if the bike components of the road bike is part of the current setup
        /// </summary>
        /// <returns>true if the bike components are of the type road bike, false if not or could not be opened</returns>
        bool HasRoadBike();
    }
}
