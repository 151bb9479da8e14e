/*
 * Returns the current session id, or forces a new one and returns it.
 */
namespace Sydenor.Backend.Sys.AppSession
{
    public interface IAppSessionManager
    {
        string CurrentSession { get; }
        string ForceRenewSession();
    }
}
