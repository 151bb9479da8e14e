/*
 * Rider kinds on the map; MainRider is value 0.
 */
namespace Sydenor.UI.Training.Map
{
    public enum MapRiderType
    {
        MainRider,
        FriendRider,
        OtherRider
    }
}
