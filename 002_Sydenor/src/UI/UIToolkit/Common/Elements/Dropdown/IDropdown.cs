/*
 * Dropdown contract: its VisualElement and UitkNavigation, two settable close Actions, and calls
 * that refresh placement and rescan.
 */
using System;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dropdown
{
    public interface IDropdown
    {
        // Core properties
        VisualElement Element { get; }
        UitkNavigation Navigation { get; }

        // Event handlers
        Action OnCloseAction { get; set; }
        Action CloseDropdown { get; set; }
        
        // Methods
        void RefreshPlacement();
        void ReScan();
    }
}
