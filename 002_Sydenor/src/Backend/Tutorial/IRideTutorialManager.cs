/*
 * Contract for fetching ride tutorial data asynchronously; only the scenario lookup accepts a
 * cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Tutorial.Model;

namespace Sydenor.Backend.Tutorial
{
    public interface IRideTutorialManager
    {
        Task<RideTutorialScenario> GetRideTutorialScenarioAsync(CancellationToken token);
        Task<RideTutorialData> GetTutorialDataAsync();
    }
}
