/*
 * User segment categories, with Unknown as zero, so it is the default value.
 */
namespace Sydenor.Backend.User.Segmentation
{
    public enum UserSegmentationType
    {
        Unknown,
        Adventure,
        Social,
        Trainer
    }
}
