/*
 * Saves a training activity to health storage, asynchronously.
 */
using System.Threading.Tasks;
using Sydenor.Backend.Activity.Model;

namespace  Sydenor.Backend.Health
{
    public interface IHealthActivityManager
    {
        Task SaveHealthActivityAsync(ITrainingActivity trainingActivity);
    }
}
