/*
 * Fetches the newest items of six content kinds, one asynchronous method per kind. Each method
 * takes an optional limit that defaults to null and a cancellation token. Each returns a nullable
 * NewContentItems wrapper, so callers must handle a null result. Training plans use the BFF
 * contract type TrainingPlanContractData rather than a backend model.
 */
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.NewContent.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.NewContent
{
    public interface INewContentManager
    {
        Task<NewContentItems<RouteOverview>?> GetNewRouteContentAsync(int? limit = null, CancellationToken ct = default);
        Task<NewContentItems<WorkoutOverview>?> GetNewWorkoutContentAsync(int? limit = null, CancellationToken ct = default);
        Task<NewContentItems<ChallengeItem>?> GetChallengeContentAsync(int? limit = null, CancellationToken ct = default);
        Task<NewContentItems<EventOverview>?> GetNewEventContentAsync(int? limit = null, CancellationToken ct = default);
        Task<NewContentItems<AvatarPartItem>?> GetNewAvatarPartContentAsync(int? limit = null, CancellationToken ct = default);
        Task<NewContentItems<TrainingPlanContractData>?> GetNewTrainingPlanContentAsync(int? limit = null, CancellationToken ct = default);
    }
}
