/*
 * Base for polled instruction checkers. It validates and keeps the instruction list, the training
 * and the display callback, and tracks progress in currentInstructionIndex and
 * lastInstructionDisplayed. Subclasses show an instruction, advance the index, then call
 * CheckLastInstructionDisplayed.
 */
using System;
using System.Collections.Generic;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training.Instructions
{
    public abstract class InstructionsUpdateChecker
    {
        protected readonly ITraining training;

        protected int currentInstructionIndex;
        protected bool lastInstructionDisplayed;
        protected readonly List<Instruction> instructions;

        public abstract void Update();

        public Action<Instruction, int> ShowInstruction { get; private set; }
        public Action LastInstructionDisplayed { get; set; }

        public InstructionsUpdateChecker(List<Instruction> instructions, ITraining training, Action<Instruction, int> showInstruction)
        {
            // An empty list is rejected as well as a null one, so subclasses can read the first
            // element safely.
            if (instructions.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(instructions));
            
            this.instructions = instructions;
            this.training = training ?? throw new ArgumentNullException(nameof(training));
            this.ShowInstruction = showInstruction ?? throw new ArgumentNullException(nameof(showInstruction));
        }

        protected bool CheckLastInstructionDisplayed()
        {
            // The flag becomes true once the index equals the count, e.g. 3 after three shows of
            // three. The optional callback fires on that call.
            lastInstructionDisplayed = currentInstructionIndex == this.instructions.Count;

            if (lastInstructionDisplayed)
            {
                LastInstructionDisplayed?.Invoke();
            }

            return lastInstructionDisplayed;
        }
    }
}
