/*
 * Shows one of two child layouts, found by the classes responsive-preferred and
 * responsive-compact, and hides the other according to CompactMode, unless a custom switch
 * callback is set and takes over the swap. Every geometry change reapplies the current mode, so
 * children that are attached after construction still end up shown or hidden correctly. The
 * element never measures itself: PreferredWidth and CompactWidth are declared values that a parent
 * such as the status bar reads to decide when to set CompactMode.
 */
using System;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status
{
    /// <summary>
    ///    Responsively swaps between two different layouts based on the available space.
    ///    The chosen layout is configured via a serialized boolean.
    ///    It expects two children elements with the classes "responsive-preferred" and "responsive-compact".
    /// </summary>
    [UxmlElement("responsive-element")]
    public partial class ResponsiveElement : VisualElement
    {
        private VisualElement preferred;

        /// <summary>
        /// The lookup is kept only once it finds an element; a null result is queried again on the
        /// next access, which matters while the children are not yet attached.
        /// </summary>
        private VisualElement Preferred =>
            preferred ??= this.Q(classes: "responsive-preferred");

        private VisualElement compact;

        private VisualElement Compact =>
            compact ??= this.Q(classes: "responsive-compact");
        
        private bool compactMode;

        public Action<bool> CustomCompactModeSwitchFunc { get; set; }
        
        public ResponsiveElement()
        {
            CompactMode = false;
            this.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        private void OnGeometryChanged(GeometryChangedEvent evt) => CompactMode = compactMode;

        [UxmlAttribute("compact-mode")]
        [Tooltip("Used for preview in builder, don't set")]
        public bool CompactMode
        {
            get => compactMode;
            set
            {
                compactMode = value;
                if (CustomCompactModeSwitchFunc != null) CustomCompactModeSwitchFunc(value);
                else
                {
                    if (value)
                    {
                        Preferred?.SetDisplay(false);
                        Compact?.SetDisplay(true);
                    }
                    else
                    {
                        Preferred?.SetDisplay(true);
                        Compact?.SetDisplay(false);
                    }
                }
            }
        }

        [UxmlAttribute("preferred-width")]
        public float PreferredWidth { get; set; }

        [UxmlAttribute("compact-width")]
        public float CompactWidth { get; set; }

        /// <summary>
        /// For example, a preferred width of 180 and a compact width of 60 save 120 when the
        /// element is switched to compact.
        /// </summary>
        public float WidthSavings => PreferredWidth - CompactWidth;
    }
}
