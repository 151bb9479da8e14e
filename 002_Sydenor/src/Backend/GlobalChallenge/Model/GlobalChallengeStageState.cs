/*
 * State of a global challenge stage: locked, active or completed.
 */
namespace Sydenor.Backend.GlobalChallenge.Model
{
    public enum GlobalChallengeStageState
    {
        Locked = 0,
        Active = 1,
        Completed = 2
    }
}
