/*
 * Declares a startup-screen navigation command that adds no members to UICommand.
 */
namespace Sydenor.UI.Common.Command
{
    public class NavigateToStartUpScreenCommand : UICommand
    {
    }
}
