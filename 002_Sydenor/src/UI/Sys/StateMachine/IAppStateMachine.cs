/*
 * Paired force and ease calls for busy and for training, plus a query for the current state.
 */
namespace Sydenor.UI.Sys.StateMachine
{
    public interface IAppStateMachine
    {
        void ForceBusy();
        void EaseBusy();

        void ForceTraining();
        void EaseTraining();

        AppState GetCurrentState();
    }
}
