/*
 * Shows instructions one after another on a time schedule. The first appears once training time
 * reaches the initial delay. Each later one appears after the previous display time plus a gap,
 * measured from the Update that showed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.Instructions
{
    public class IntervalChecker : InstructionsUpdateChecker
    {
        private readonly TimeSpan intervalBetweenInstructions;
        private List<IntervalInstruction> instructions;
        private TimeSpan showNextInstructionAt = TimeSpan.MinValue;

        public IntervalChecker(List<IntervalInstruction> instructions, ITraining training, Action<Instruction, int> showInstruction, TimeSpan intervalBetweenInstructions = default, TimeSpan firstInstructionDelay = default)
            : base(instructions.Cast<Instruction>().ToList(), training, showInstruction)
        {
            this.instructions = instructions;
            // A gap of zero counts as unset and becomes 10 seconds, so a zero gap cannot be
            // requested.
            this.intervalBetweenInstructions = intervalBetweenInstructions == default ? TimeSpan.FromSeconds(10) : intervalBetweenInstructions;
            this.showNextInstructionAt = TimeSpan.Zero + firstInstructionDelay;
        }

        public override void Update()
        {
            if (this.lastInstructionDisplayed == true)
                return;
            
            // training.Time is compared as seconds against the scheduled TimeSpan.
            if (this.training.Time < this.showNextInstructionAt.TotalSeconds)
                return;

            IntervalInstruction instruction = instructions[this.currentInstructionIndex];
            this.ShowInstruction.Invoke(instruction, this.currentInstructionIndex);
            this.currentInstructionIndex++;

            // The next time is based on when this Update ran, not on the scheduled time, so
            // polling delay carries forward. Example: shown at Time 30 with 15 s display and a 10
            // s gap, the next is due at 55.
            showNextInstructionAt =
                TimeSpan.FromSeconds(training.Time + instruction.DisplayDuration.TotalSeconds +
                                     intervalBetweenInstructions.TotalSeconds);

            // Once the last instruction has been shown, the set flag makes every later Update
            // return at once.
            this.CheckLastInstructionDisplayed();
        }
    }
}
