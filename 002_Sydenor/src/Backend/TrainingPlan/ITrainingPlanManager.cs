/*
 * Training plan operations for the screens: listing plans, optionally filtered by tags; listing
 * the tags; loading one plan's detail; and joining or leaving a plan. Joining and leaving answer
 * with the plan's new buttons state.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.TrainingPlan.Model;

namespace Sydenor.Backend.TrainingPlan
{
    public interface ITrainingPlanManager
    {
        Task<List<TrainingPlanContractData>> GetTrainingPlansAsync(CancellationToken ct = default);
        Task<List<TrainingPlanContractData>> GetTrainingPlansAsync(string tags, CancellationToken ct = default);
        Task<List<TagsContractData>> GetTrainingPlanTagsAsync(CancellationToken ct = default);
        Task<TrainingPlanDetailViewModel> GetTrainingPlanDetailAsync(int trainingPlanId, CancellationToken ct = default);
        Task<TrainingPlanButtonsViewModel> RegisterAsync(int trainingPlanId, CancellationToken ct = default);
        Task<TrainingPlanButtonsViewModel> LeaveAsync(int trainingPlanId, CancellationToken ct = default);
    }
}
