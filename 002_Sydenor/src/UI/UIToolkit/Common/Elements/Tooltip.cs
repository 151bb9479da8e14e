using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements
{
    /// <summary>
    /// Floating box a screen shows next to the element under the pointer or the navigation
    /// focus. It sits below the target, or above when there is no room, kept inside the screen.
    /// </summary>
    public class Tooltip : VisualElement
    {
        public const string UssClassName = "tooltip";
        private const float Gap = 8f;

        private VisualElement target;

        public Tooltip()
        {
            name = "Tooltip";
            AddToClassList(UssClassName);
            pickingMode = PickingMode.Ignore;
            style.position = Position.Absolute;
            style.display = DisplayStyle.None;
            RegisterCallback<GeometryChangedEvent>(_ => Place());
        }

        /// <summary>
        /// The element the tooltip belongs to; null hides it.
        /// </summary>
        public VisualElement Target
        {
            get => target;
            set
            {
                target = value;
                style.display = target != null ? DisplayStyle.Flex : DisplayStyle.None;
                BringToFront();
                Place();
            }
        }

        public void SetContent(VisualElement content)
        {
            Clear();
            if (content != null)
            {
                Add(content);
            }
        }

        private void Place()
        {
            if (target?.panel == null || parent == null)
            {
                return;
            }
            var world = target.worldBound;
            var bounds = new Rect(parent.WorldToLocal(world.position), world.size);
            var size = layout.size;
            var space = parent.layout.size;
            var x = Mathf.Clamp(bounds.center.x - size.x / 2f, 0f, Mathf.Max(0f, space.x - size.x));
            var y = bounds.yMax + Gap;
            if (y + size.y > space.y)
            {
                y = Mathf.Max(0f, bounds.yMin - Gap - size.y);
            }
            style.left = x;
            style.top = y;
        }
    }
}
