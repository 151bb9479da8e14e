/*
 * Immutable description of one virtual gear: its position, its ratio and whether it ends the list,
 * with value equality. The constructor rejects a negative index or a ratio that is not positive.
 * IsFirst is derived from the index, while the caller must supply IsLast, because the gear does
 * not know the length of the list.
 */
using System;

namespace Sydenor.Backend.Device.Shifting.VirtualGearing
{
    public class VirtualGear : IEquatable<VirtualGear>
    {
        public VirtualGear(int index, double gearRatio, bool isLast)
        {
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

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // IsFirst is left out because it follows from Index; ratios are compared exactly, with
            // no precision tolerance.
            return Index == other.Index
                   && GearRatio.Equals(other.GearRatio)
                   && IsLast == other.IsLast;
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

            // The exact type check keeps an instance of a derived type from comparing equal to a
            // base VirtualGear.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((VirtualGear)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal gears share a hash.
            return HashCode.Combine(Index, GearRatio, IsLast);
        }

        public static bool operator ==(VirtualGear left, VirtualGear right)
        {
            // The static object.Equals handles null on either side, then calls the override above.
            return Equals(left, right);
        }

        public static bool operator !=(VirtualGear left, VirtualGear right)
        {
            return !Equals(left, right);
        }
    }
}
