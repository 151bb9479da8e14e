/*
 * Helpers for setups: a null setup or a null or empty part list counts as empty; reward part data
 * keeps its colour.
 */
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Avatar.Model
{
    public static class UserAvatarSetupExtensions
    {
        public static bool IsNullOrEmpty(this UserAvatarSetup setup) => setup?.Parts == null || setup.Parts.Count == 0;

        public static AvatarPart ToAvatarPart(this RewardAvatarPartContractData data) =>
            new AvatarPart { Id = data.Id, Category = data.Category, Color = data.Color };
    }
}
