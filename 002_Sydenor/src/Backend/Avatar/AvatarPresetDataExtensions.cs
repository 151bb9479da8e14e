using System.Linq;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;

namespace Sydenor.Backend.Avatar
{
    public static class AvatarPresetDataExtensions
    {
        /// <summary>
        /// A preset is the user's when the server marks it owned, when the user's avatar wears it,
        /// or when one of the user's garage presets was made from it.
        /// </summary>
        public static async Task<bool> UserOwnsPreset(this AvatarPresetData preset, IAvatarInfoManager avatarInfoManager)
        {
            if (preset.Owned)
            {
                return true;
            }

            if ((await avatarInfoManager.GetCurrentUserAvatarSetupAsync())?.PresetId == preset.Id)
            {
                return true;
            }

            var customPresets = await avatarInfoManager.GetCustomUserAvatarPresetsAsync();
            return customPresets?.Any(p => p.OriginalPresetId == preset.Id) == true;
        }
    }
}
