/*
 * An instruction with no trigger value of its own; it tags itself as Interval, and IntervalChecker
 * decides its timing.
 */
using System;

namespace Sydenor.Backend.Training.Instructions
{
    public class IntervalInstruction : Instruction
    {
        public override InRideInstructionType Type => InRideInstructionType.Interval;

        public IntervalInstruction(string text) : base(text)
        {
        }

        public IntervalInstruction(string text, TimeSpan duration) : base(text, duration)
        {
        }
    }
}
