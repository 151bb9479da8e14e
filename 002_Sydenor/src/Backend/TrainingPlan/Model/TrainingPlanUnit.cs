/*
 * One unit of a training plan, converted from contract data. Its unit type is cast from the
 * numeric contract value, and its duration seconds become a TimeSpan.
 */
using System;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.TrainingPlan.Model
{
    public class TrainingPlanUnit
    {
        public TrainingPlanUnit(TrainingPlanUnitContractData container)
        {
            Id = container.Id;
            UnitId = container.UnitId;
            UnitType = (TrainingPlanUnitType)container.UnitType;
            // For example, 1800 seconds gives 30 minutes.
            Duration = TimeSpan.FromSeconds(container.DurationSecond);
            Order = container.Order;
            Finished = container.Finished;
        }

        public int Id { get; }
        public int UnitId { get; }
        public TrainingPlanUnitType UnitType { get; }
        public TimeSpan Duration { get; }
        public int Order { get; }
        public bool Finished { get; }
    }
}
