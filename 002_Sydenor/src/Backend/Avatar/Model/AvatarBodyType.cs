/*
 * Two body types; Male, being zero, is the default value.
 */
namespace Sydenor.Backend.Avatar.Model
{
    public enum AvatarBodyType
    {
        Male,
        Female
    }
}
