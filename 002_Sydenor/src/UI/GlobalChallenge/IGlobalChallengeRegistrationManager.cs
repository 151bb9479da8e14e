/*
 * A single async call to register for a global challenge, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Sydenor.UI.GlobalChallenge
{
    public interface IGlobalChallengeRegistrationManager
    {
        Task RegisterForChallengeAsync(CancellationToken ct = default);
    }
}
