/*
 * Builds an IRetryPolicy from a RetrySetup, the first link of the factory, policy and controller
 * chain.
 */
namespace Sydenor.Backend.Network.Retry
{
    public interface IRetryPolicyFactory
    {
        IRetryPolicy GetRetryPolicy(RetrySetup setup);
    }
}
