/*
 * Declares an empty message type that has no fields or members.
 */
namespace Sydenor.Backend.QuestLog
{
    public class QuestClaimedMessage
    {
    }
}
