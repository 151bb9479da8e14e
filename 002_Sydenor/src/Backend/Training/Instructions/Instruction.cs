/*
 * Defines what every in-ride instruction carries: text, a display time and a Type tag fixed by
 * each subclass. Without an explicit duration, the display time is 15 seconds.
 */
using System;

namespace Sydenor.Backend.Training.Instructions
{
    public abstract class Instruction
    {
        protected static readonly TimeSpan DefaultDisplayDuration = TimeSpan.FromSeconds(15);

        public string Text { get; protected set; }
        public TimeSpan DisplayDuration { get; protected set; }
        public abstract InRideInstructionType Type { get; }
        
        public Instruction(string text)
        {
            this.Text = text;
            this.DisplayDuration = DefaultDisplayDuration;
        }

        public Instruction(string text, TimeSpan duration)
        {
            this.Text = text;
            this.DisplayDuration = duration;
        }
    }

    /// <summary>
    /// Kind tag returned by Instruction.Type; each value is returned by one of the instruction
    /// subclasses.
    /// </summary>
    public enum InRideInstructionType
    {
        Time,
        Distance,
        Interval,
    }
}
