/*
 * Shows distance-triggered instructions in list order as the main rider's route distance reaches
 * each threshold. Update is polled, and each call shows at most one instruction. After showing it,
 * Update advances the shared index and either marks the list finished or loads the next threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.Instructions
{
    public class DistanceChecker : InstructionsUpdateChecker
    {
        private readonly List<DistanceInstruction> instructions;
        private double showNextInstructionAt;

        public DistanceChecker(List<DistanceInstruction> instructions, RouteTraining training, Action<Instruction, int> showInstruction)
            : base(instructions.Cast<Instruction>().ToList(), training, showInstruction)
        {
            this.instructions = instructions;
            // The base constructor has already rejected an empty list, so First() finds an
            // element.
            this.showNextInstructionAt = this.instructions.First().ShowAtRouteDistance;
        }

        public override void Update()
        {
            if (lastInstructionDisplayed)
            {
                return;
            }

            // Only the next threshold is compared, so list order decides display order: with
            // thresholds 500 then 200, the second appears on the first Update after 500.
            if ((this.training as RouteTraining).MainRider.RouteDistance < this.showNextInstructionAt)
            {
                return;
            }
            
            DistanceInstruction instruction = instructions[currentInstructionIndex];
            ShowInstruction.Invoke(instruction, currentInstructionIndex);
            this.currentInstructionIndex++;

            // This check stops the next line from indexing past the end once the last instruction
            // is shown.
            if (!CheckLastInstructionDisplayed())
            {
                showNextInstructionAt = instructions[currentInstructionIndex].ShowAtRouteDistance;
            }
        }
    }
}
