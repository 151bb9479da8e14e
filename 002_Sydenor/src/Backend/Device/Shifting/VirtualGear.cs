/*
 * Immutable value object for one virtual gear: its position, its ratio and whether it sits at
 * either end of the range. Equality uses index, ratio and the last flag, and the == and !=
 * operators go through that same equality.
 */
using System;

namespace Sydenor.Backend.Device.Shifting
{
    public class VirtualGear : IEquatable<VirtualGear>
    {
        public VirtualGear(int index, double gearRatio, bool isLast)
        {
            // Rejects a negative index or a non-positive ratio at construction, so every instance
            // holds a positive ratio.
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "Index must be non-negative");
            }

            if (gearRatio <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(gearRatio), "Gear ratio must be positive");
            }

            Index = index;
            GearRatio = gearRatio;
            // IsFirst follows from the index alone, while IsLast must come from the caller, who
            // knows the gear count.
            IsFirst = Index == 0;
            IsLast = isLast;
        }
        
        public int Index { get; }

        public double GearRatio { get; }

        public bool IsFirst { get; }

        public bool IsLast { get; }

        public bool Equals(VirtualGear other)
        {
            if (other is null)
            {
                return false;
            }

            // Ratios are compared exactly, not within any precision, so 1.11 and 1.1100001 count
            // as different gears.
            return ReferenceEquals(this, other) || 
                   Index == other.Index && GearRatio.Equals(other.GearRatio) && IsLast == other.IsLast;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((VirtualGear)obj);
        }
        
        public override int GetHashCode()
        {
            return HashCode.Combine(Index, GearRatio, IsLast);
        }

        public static bool operator ==(VirtualGear left, VirtualGear right)
        {
            // Static object.Equals treats two nulls as equal and one null as unequal, so comparing
            // against a null previous gear works.
            return Equals(left, right);
        }

        public static bool operator !=(VirtualGear left, VirtualGear right)
        {
            return !Equals(left, right);
        }
    }
}
