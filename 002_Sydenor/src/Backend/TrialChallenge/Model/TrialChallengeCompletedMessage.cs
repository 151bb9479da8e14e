/*
 * Empty message that the trial challenge manager publishes after a saved task leaves all tasks
 * completed.
 */
namespace Sydenor.Backend.TrialChallenge.Model
{
    public class TrialChallengeCompletedMessage
    {
    }
}
