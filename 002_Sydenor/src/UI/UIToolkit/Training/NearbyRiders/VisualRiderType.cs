/*
 * Flags for rider kinds. Each member is a distinct bit from 1 << 0 up to 1 << 14, so one value can
 * hold several kinds at once: for example, Friend | Leader is 1 + 2 = 3. None is 0.
 */
using System;

namespace Sydenor.UI.UIToolkit.Training.NearbyRiders
{
    [Flags]
    public enum VisualRiderType
    { // Bit shift
        None = 0,
        Friend = 1 << 0,
        Leader = 1 << 1,
        Followed = 1 << 2,
        Pr = 1 << 3,
        Virtual = 1 << 4,
        SegmentUser = 1 << 5,
        SegmentQom = 1 << 6,
        SegmentKom = 1 << 7,
        Ghost = 1 << 8,
        SegmentChallenger = 1 << 9,
        SegmentClimb = 1 << 10,
        SegmentSprint = 1 << 11,
        SegmentRolling = 1 << 12,
        PacePartner = 1 << 13,
        TutorialRider = 1 << 14
    }
}
