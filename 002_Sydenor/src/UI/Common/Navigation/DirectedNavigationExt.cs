/*
 * Restricts the selectables that directed navigation may move between to those under a chosen root
 * transform. GetAllSelectables returns a configured explicit list unchanged; otherwise it fills
 * s_SelectableBuffer with every selectable and, when a RectTransform root or Screen is set, keeps
 * only their descendants. The method sets s_SelectableBufferCount alongside each array it returns.
 * Types reads or writes the four direction config types as one value.
 */
using System.Linq;
using IEVO.UI.uGUIDirectedNavigation;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Navigation
{
    public class DirectedNavigationExt : DirectedNavigation
    {
        public Transform Screen { get; set; }


        /// <summary>
        /// Returns false when either argument is null. Otherwise the walk starts at the
        /// selectable's direct parent, so the result is true only when the given transform is a
        /// strict ancestor.
        /// </summary>
        private static bool IsInParent(Selectable sel, Transform parent)
        {
            if (sel == null || parent == null) return false;

            Transform parentTr = sel.transform.parent;
            do
            {
                if (parentTr == parent) return true;
                parentTr = parentTr.parent;
            } while (parentTr != null);

            return false;
        }

        protected override Selectable[] GetAllSelectables(Config config)
        {
            if (config.Type == DirectedNavigationType.Value.SelectableList)
            {
                var result = config.SelectableList.SelectableList;
                s_SelectableBufferCount = result.Length;
                return result;
            }

            // The buffer must hold every selectable before AllSelectablesNoAlloc fills it. The
            // filtered branch replaces the buffer with a shorter array, so a later call may grow
            // it again here.
            if (s_SelectableBuffer.Length < Selectable.allSelectableCount)
                s_SelectableBuffer = new Selectable[Selectable.allSelectableCount];

            // With no Screen and no usable RectTransform root, all selectables stay candidates.
            if (Screen == null && (config.Type != DirectedNavigationType.Value.RectTransform || config.RectTransform.RectTransform == null))
            {
                //default behavior
                s_SelectableBufferCount = Selectable.AllSelectablesNoAlloc(s_SelectableBuffer);
            }
            else
            {
                s_SelectableBufferCount = Selectable.AllSelectablesNoAlloc(s_SelectableBuffer);

                
				// A RectTransform root set in the config takes precedence over Screen.
				var parent = config.Type == DirectedNavigationType.Value.RectTransform && config.RectTransform.RectTransform != null ? config.RectTransform.RectTransform.transform : Screen;
				// Take limits the filter to the entries just written, leaving out any older
				// entries past the count. ToArray allocates a new array that becomes the buffer.
				s_SelectableBuffer = s_SelectableBuffer.Take(s_SelectableBufferCount).Where(sel => IsInParent(sel, parent)).ToArray();

                s_SelectableBufferCount = s_SelectableBuffer.Length;
            }
            return s_SelectableBuffer;
        }


        public class ConfigTypes
        {
            public DirectedNavigationType.Value Left;
            public DirectedNavigationType.Value Right;
            public DirectedNavigationType.Value Up;
            public DirectedNavigationType.Value Down;
        }
        /// <summary>
        /// The getter builds a new snapshot on each read. Editing its fields changes nothing until
        /// the object is assigned back through the setter.
        /// </summary>
        public ConfigTypes Types
        {
            get
            {
                return new ConfigTypes
                {
                    Left = ConfigLeft.Type,
                    Right = ConfigRight.Type,
                    Up = ConfigUp.Type,
                    Down = ConfigDown.Type
                };
            }
            set
            {
                ConfigLeft.Type = value.Left;
                ConfigRight.Type = value.Right;
                ConfigUp.Type = value.Up;
                ConfigDown.Type = value.Down;
            }
        }
    }
}
