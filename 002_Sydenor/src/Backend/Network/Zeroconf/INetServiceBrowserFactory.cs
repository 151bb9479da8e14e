/*
 * Creates INetServiceBrowser instances.
 */
namespace Sydenor.Backend.Network.Zeroconf
{
	public interface INetServiceBrowserFactory
	{
		INetServiceBrowser CreateServiceBrowser();
	}
}
