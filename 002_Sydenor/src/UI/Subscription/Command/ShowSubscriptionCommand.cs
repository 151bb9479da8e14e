/*
 * Carries no data; its type alone selects the processor that handles it.
 */
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.UI.Subscription.Command
{
	public class ShowSubscriptionCommand : IAppCommand
	{

	}
}
