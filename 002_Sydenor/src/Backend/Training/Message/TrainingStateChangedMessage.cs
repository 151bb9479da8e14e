/*
 * Carries a new TrainingState to whoever listens for training state changes.
 */
namespace Sydenor.Backend.Training.Message
{
    public class TrainingStateChangedMessage
    {
        public TrainingStateChangedMessage(TrainingState state)
        {
            State = state;
        }

        public TrainingState State { get; }
    }
}
