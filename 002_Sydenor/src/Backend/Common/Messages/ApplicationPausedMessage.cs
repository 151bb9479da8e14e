/*
 * Immutable message stating whether the application is paused, set at construction.
 */
namespace Sydenor.Backend.Common.Messages
{
    public class ApplicationPausedMessage
    {
        public bool IsPaused { get; }

        public ApplicationPausedMessage(bool isPaused)
        {
            IsPaused = isPaused;
        }
    }
}
