using System;

namespace Sydenor.Backend.Training.Instructions
{
    public class TimeInstruction : Instruction
    {
        /// <summary>
        /// Training time at which the instruction becomes due.
        /// </summary>
        public TimeSpan ShowAtTrainingTime { get; private set; }

        public TimeInstruction(string text, TimeSpan showAtTrainingTime) : base(text)
        {
            this.ShowAtTrainingTime = showAtTrainingTime;
        }

        public TimeInstruction(string text, TimeSpan showAtTrainingTime, TimeSpan duration) : base(text, duration)
        {
            this.ShowAtTrainingTime = showAtTrainingTime;
        }
    }
}
