using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.TrainingPlan.Model
{
    /// <summary>
    /// A named block of a training plan with its units in plan order.
    /// </summary>
    public class TrainingPlanBlock
    {
        public TrainingPlanBlock(TrainingPlanBlockContractData container)
        {
            Name = container.Name;
            // A missing unit list becomes an empty one; the units keep the order they came in.
            TrainingUnits = container.TrainingUnits?.Select(u => new TrainingPlanUnit(u)).ToList()
                ?? new List<TrainingPlanUnit>();
        }

        public string Name { get; }
        public IReadOnlyList<TrainingPlanUnit> TrainingUnits { get; }
    }
}
