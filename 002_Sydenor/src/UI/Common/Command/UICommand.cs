/*
 * Abstract base that ties UI-layer commands to the backend IAppCommand contract without adding
 * members.
 */
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.UI.Common.Command
{
    public abstract class UICommand : IAppCommand
    {
    }
}
