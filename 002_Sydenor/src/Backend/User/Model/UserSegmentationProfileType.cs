/*
 * User segment categories with explicit numeric values, where zero means Unknown.
 */
namespace Sydenor.Backend.User.Model
{
    public enum UserSegmentationProfileType
    {
        Unknown = 0,
        Adventure = 1,
        Social = 2,
        Training = 3,
        Triathlete = 4
    }
}
