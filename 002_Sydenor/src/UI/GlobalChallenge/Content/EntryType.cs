/*
 * Kinds of global challenge content entries: stage reward or description.
 */
namespace Sydenor.UI.GlobalChallenge.Content
{
    public enum EntryType
    {
        StageReward,
        Description
    }
}
