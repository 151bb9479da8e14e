/*
 * Empty message type with no fields, so a receiver learns nothing beyond the type itself.
 */
namespace Sydenor.Backend.Challenge.Message
{
    public class ChallengesRefreshedMessage
    {
    }
}
