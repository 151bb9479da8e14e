using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.TrainingPlan.Model
{
    /// <summary>
    /// A named stage of a plan (a week, a phase) and its units in order.
    /// </summary>
    public class TrainingPlanBlock
    {
        public TrainingPlanBlock(TrainingPlanBlockContractData container)
        {
            Name = container.Name;
            TrainingUnits = container.TrainingUnits?.Select(u => new TrainingPlanUnit(u)).OrderBy(u => u.Order).ToList()
                            ?? new List<TrainingPlanUnit>();
        }

        public string Name { get; }
        public IReadOnlyList<TrainingPlanUnit> TrainingUnits { get; }
    }

    /// <summary>
    /// What a plan unit is; the BFF sends it as a number.
    /// </summary>
    public enum TrainingPlanUnitType
    {
        Workout = 0,
    }
}
