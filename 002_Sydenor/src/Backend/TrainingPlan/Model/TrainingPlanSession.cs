/*
 * Read-only snapshot of a training plan session, copied from contract data.
 */
using System;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.TrainingPlan.Model
{
    public class TrainingPlanSession
    {
        public TrainingPlanSession(TrainingPlanSessionContractData container)
        {
            // Null contract data throws ArgumentNullException.
            if (container == null) throw new ArgumentNullException(nameof(container));

            Id = container.Id;
            State = container.State;
            StartTime = container.StartTime;
            FinishedUnitsCount = container.FinishedUnitsCount;
            // Elapsed seconds become a TimeSpan; for example, 5400 gives 1 h 30 min.
            ElapsedTime = TimeSpan.FromSeconds(container.ElapsedTimeSeconds);
        }

        public int Id { get; }
        public TrainingPlanSessionState State { get; }
        public DateTime StartTime { get; }
        public int FinishedUnitsCount { get; }
        public TimeSpan ElapsedTime { get; }
    }
}
