/*
 * An instruction tied to a route distance. Its two constructors differ only in whether the display
 * time is given or is the base default of 15 seconds.
 */
using System;

namespace Sydenor.Backend.Training.Instructions
{
    public class DistanceInstruction : Instruction
    {
        public double ShowAtRouteDistance { get; private set; }
        public override InRideInstructionType Type => InRideInstructionType.Distance;

        public DistanceInstruction(string text, double showAtRouteDistance) : base(text)
        {
            this.ShowAtRouteDistance = showAtRouteDistance;
        }

        public DistanceInstruction(string text, double showAtRouteDistance, TimeSpan duration) : base(text, duration)
        {
            this.ShowAtRouteDistance = showAtRouteDistance;
        }
    }
}
