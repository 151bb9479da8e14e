/*
 * Empty command whose type alone requests the shifting state.
 */
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.UI.Training.Shifting
{
    public class ShiftingStateCommand : IAppCommand
    {
    }
}
