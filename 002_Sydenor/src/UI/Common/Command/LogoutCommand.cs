/*
 * Declares a logout command that adds no members to UICommand.
 */
namespace Sydenor.UI.Common.Command
{
    public class LogoutCommand : UICommand
    {
    }
}
