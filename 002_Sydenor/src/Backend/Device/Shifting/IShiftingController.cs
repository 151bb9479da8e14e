/*
 * Contracts for virtual gearing. IVirtualGearManager maps gear ratios to indexes and back.
 * IShiftingController changes the current gear, reports a ShiftingState and raises
 * OnVirtualGearChanged with the old gear and the new gear.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Device.Shifting
{
    public interface IVirtualGearManager
    {
        int GearsCount { get; }
        IEnumerable<double> GearRations { get; }
        double GearRationPrecision { get; }
        int IndexOf(double gearRatio);
        double GearAtIndex(int index);
    }

    public interface IShiftingController
    {
        event Action<VirtualGear /* oldGear */, VirtualGear /* newGear */> OnVirtualGearChanged;

        ShiftingState State { get; }
        VirtualGear CurrentGear { get; }

        bool ShiftingActive { get; }
        int GearsCount { get; }

        void AllowVirtualShifting(bool allow);
        
        bool SetGear(int index);
        bool ShiftUp();
        bool ShiftDown();
    }


    /// <summary>
    /// None is the zero default. The Not states each mark a different reason why shifting is not
    /// active, and Active marks that it is.
    /// </summary>
    public enum ShiftingState
    {
        None,
        NotAvailable,
        NotSupported,
        NotAllowed,
        NotActive,
        Active
    }
}
