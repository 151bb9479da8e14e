/*
 * Detail view model for a training plan. The base type is built from the plan part of the
 * contract, and this type adds the plan's blocks and a promo flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.TrainingPlan.Model
{
    public class TrainingPlanDetailViewModel : TrainingPlanViewModel
    {
        public bool ShouldShowFtpPromo { get; }

        public IReadOnlyList<TrainingPlanBlock> Blocks { get; }

        /// <summary>
        /// Scans the blocks in order and skips null unit lists. If block 1 is fully finished and
        /// the second unit of block 2 is the first unfinished workout, that unit is returned. The
        /// result is null if no unit qualifies.
        /// </summary>
        public TrainingPlanUnit NextUnit => Blocks?.Select(block => block.TrainingUnits?
                .FirstOrDefault(tu => !tu.Finished && tu.UnitType == TrainingPlanUnitType.Workout))
            .FirstOrDefault(tu => tu != null);

        public TrainingPlanDetailViewModel(TrainingPlanDetailContractData data, bool shouldShowFtpPromo = false) : base(data.TrainingPlan)
        {
            if (data == null)
                throw new ArgumentNullException($"{nameof(TrainingPlanViewModel)} cannot be created because data is null.");

            // A null block list becomes an empty array, so Blocks is never null after
            // construction.
            Blocks = data.TrainingPlanBlocks?.Select(b => new TrainingPlanBlock(b)).ToList().AsReadOnly() as IReadOnlyList<TrainingPlanBlock> ?? Array.Empty<TrainingPlanBlock>();
            ShouldShowFtpPromo = shouldShowFtpPromo;
        }
    }
}
