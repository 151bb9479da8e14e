/*
 * Carries a gear change from PreviousGear to TargetGear and checks that both indicators fit the
 * shifting type. A front index of -1 marks an indicator without a front gear: Sequential requires
 * -1 on both indicators, FronAndRear forbids it on either, and other types are not checked.
 */
using System;

namespace Sydenor.Backend.Device.Shifting.Message
{
    public class CurrentGearChangedMessage
    {
        public CurrentGearChangedMessage(ShiftingType shiftingType, GearIndicator targetGear, GearIndicator previousGear)
        {
            TargetGear = targetGear ?? throw new ArgumentNullException(nameof(targetGear), "Target gear cannot be null.");
            PreviousGear = previousGear ?? throw new ArgumentNullException(nameof(previousGear), "Previous gear cannot be null.");
            ShiftingType = shiftingType;
            switch (shiftingType)
            {
                case ShiftingType.Sequential:
                    if (targetGear.FrontGearIndex != -1 || previousGear.FrontGearIndex != -1)
                    {
                        throw new ArgumentOutOfRangeException(nameof(shiftingType), $"Front Gear should not be set for shifting type {ShiftingType.Sequential}");
                    }
                    break;
                case ShiftingType.FronAndRear:
                    if (targetGear.FrontGearIndex == -1 || previousGear.FrontGearIndex == -1)
                    {
                        throw new ArgumentOutOfRangeException(nameof(shiftingType), $"Front Gear Index is incorrect for shifting type {ShiftingType.FronAndRear}");
                    }
                    break;
            }
        }

        public GearIndicator TargetGear { get; }
        public GearIndicator PreviousGear { get; }
        public ShiftingType ShiftingType { get; }
        
        /// <summary>
        /// Always false for any type other than FronAndRear, even when the front indices differ.
        /// </summary>
        public bool FrontGearChanged => ShiftingType == ShiftingType.FronAndRear && TargetGear.FrontGearIndex != PreviousGear.FrontGearIndex;
        /// <summary>
        /// Example: rear index 3 to rear index 4 gives true, whatever the front index.
        /// </summary>
        public bool RearGearChanged => PreviousGear.RearGearIndex != TargetGear.RearGearIndex;
    }
}
