using System;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.Backend.Training.Instructions
{
    /// <summary>
    /// Shows instructions when training time, plus any skipped time, reaches each trigger; the list
    /// is assumed sorted by time.
    /// </summary>
    public class TimeChecker : InstructionsUpdateChecker
    {
        private readonly List<TimeInstruction> instructions;
        private TimeSpan showNextInstructionAt;
        private double skippedTime;

        public TimeChecker(List<TimeInstruction> instructions, ITraining training, Action<Instruction, int> showInstruction)
            : base(instructions.Cast<Instruction>().ToList(), training, showInstruction)
        {
            this.instructions = instructions;
            this.showNextInstructionAt = this.instructions.First().ShowAtTrainingTime;
        }

        public override void Update()
        {
            if (lastInstructionDisplayed)
            {
                return;
            }
            
            if (training.Time + skippedTime < this.showNextInstructionAt.TotalSeconds)
            {
                return;
            }
            
            TimeInstruction instruction = instructions[currentInstructionIndex];
            ShowInstruction.Invoke(instruction, this.currentInstructionIndex);
            this.currentInstructionIndex++;

            if (!CheckLastInstructionDisplayed())
            {
                showNextInstructionAt = instructions[currentInstructionIndex].ShowAtTrainingTime;
            }
        }

        public void SkipTime(double time)
        {
            // Skipped time accumulates; the 0.01 s is taken off so an instruction exactly at the
            // new time still counts as due.
            skippedTime += time - 0.01;
            // Jumps to the first instruction not yet passed after the skip.
            var found = instructions.FirstOrDefault(i => i.ShowAtTrainingTime.TotalSeconds >= training.Time + skippedTime);
            if (found == null)
            {
                // No later instruction remains; the flag is not set, so Update still uses the old
                // index.
                this.LastInstructionDisplayed?.Invoke();
                return;
            }

            this.showNextInstructionAt = found.ShowAtTrainingTime;
            this.currentInstructionIndex = instructions.IndexOf(found);
        }
    }
}
