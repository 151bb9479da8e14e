/*
 * Contract for sending app commands to registered processors; processors registered as user
 * processors can all be removed through UnregisterUserProcessors.
 */
namespace Sydenor.UI.Sys.AppCommand
{
    public interface IAppCommandDispatcher
    {
        void RegisterAsUserProcessor(IAppCommandProcessor processor);

        void Register(IAppCommandProcessor processor);

        void UnregisterUserProcessors();

        void Dispatch(IAppCommand command);
    }
}
