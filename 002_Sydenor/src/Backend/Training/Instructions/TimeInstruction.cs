/*
 * An instruction scheduled at an offset from the training start, kept in ShowAtTrainingTime.
 */
using System;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Training.Instructions
{
    public class TimeInstruction : Instruction
    {
        public TimeSpan ShowAtTrainingTime { get; private set; }
        public override InRideInstructionType Type => InRideInstructionType.Time;

        /// <summary>
        /// TimeFromStart and ShowTimeDuration are read as seconds. For example, 90 and 20 give a
        /// show time of 1:30 lasting 20 seconds.
        /// </summary>
        public static TimeInstruction Create(WorkoutInstruction instruction) =>
            new TimeInstruction(instruction.Text, TimeSpan.FromSeconds(instruction.TimeFromStart), TimeSpan.FromSeconds(instruction.ShowTimeDuration));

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
