/*
 * Turns an instruction from the response contract into an immutable value holding its text,
 * display duration and start offset. It can be copied with DeepCopy and compared by value. The
 * typed Equals, the object Equals and GetHashCode all use the same three fields, so equal
 * instructions hash alike.
 */
using System;
using System.Text.Json;
using ArApp.Bff.Model.Response;
using Newtonsoft.Json;

namespace Sydenor.Backend.Workout.Model
{
    public class WorkoutInstruction : IEquatable<WorkoutInstruction>
    {
        // Instruction text
        public string Text { get; }
        // Duration in seconds
        public float ShowTimeDuration { get; }
        public float TimeFromStart { get; }

        public WorkoutInstruction(Instruction container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(
                    "WorkoutInstruction cannot be created because container is null."
                );
            }

            Text = container.Text;
            // Both times are copied as given, and nothing checks that they are non-negative.
            ShowTimeDuration = container.ShowTimeDuration;
            TimeFromStart = container.TimeFromStart;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="source">Object for copy.</param>
        private WorkoutInstruction(WorkoutInstruction source)
        {
            Text = source.Text;
            ShowTimeDuration = source.ShowTimeDuration;
            TimeFromStart = source.TimeFromStart;
        }

        public WorkoutInstruction DeepCopy()
        {
            return new WorkoutInstruction(this);
        }

        public bool Equals(WorkoutInstruction other)
        {
            if (other == null)
                return false;

            // Text is compared ordinally, and the two floats must match exactly, so 12.0 and
            // 12.00001 seconds count as different instructions.
            return string.Equals(Text, other.Text)
                   && ShowTimeDuration.Equals(other.ShowTimeDuration)
                   && TimeFromStart.Equals(other.TimeFromStart);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The class is not sealed, so requiring the exact runtime type keeps a derived
            // instance from equalling a base one.
            if (obj.GetType() != GetType())
                return false;

            return Equals((WorkoutInstruction)obj);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Text, ShowTimeDuration, TimeFromStart);
        }
    }
}
