/*
 * Lists the states of a career training session, from initialization to termination.
 */
namespace Sydenor.Backend.Career.Session
{
    public enum CareerTrainingSessionState
    {
        Initialized,
        Running,
        Terminated
    }
}
