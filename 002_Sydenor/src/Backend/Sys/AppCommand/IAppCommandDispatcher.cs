/*
 * Processors register either normally or as user processors, and UnregisterUserProcessors clears
 * the user group.
 */
namespace Sydenor.Backend.Sys.AppCommand
{
    public interface IAppCommandDispatcher
    {
        void RegisterAsUserProcessor(IAppCommandProcessor processor);
        void Register(IAppCommandProcessor processor);
        void UnregisterUserProcessors();
        void Dispatch(IAppCommand command);
    }
}
