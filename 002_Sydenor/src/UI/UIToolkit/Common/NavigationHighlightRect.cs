/*
 * Holds the focus state of one UitkNavigation: a target element plus two flags, Visible and
 * Active, which together decide whether the frame shows. Every change of target or flag goes
 * through Refresh, which sets display, repositions the frame and raises OnFocusChanged. A
 * scheduled task repeats the placement every tick, so the frame follows targets that move or
 * scroll.
 */
using System;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common
{
    /// <summary>
    /// Frame drawn over the element a UitkNavigation has focused. It follows the element every
    /// frame and shows only while its navigation is active and Visible is set.
    /// </summary>
    public class NavigationHighlightRect : VisualElement
    {
        public const string UssClassName = "navigation-highlight";

        /// <summary>
        /// When Visible or Active changes, PreviousTarget equals Target; only SetTarget can make
        /// them differ.
        /// </summary>
        public class SelectionEvent
        {
            public SelectionEvent(VisualElement target, VisualElement previousTarget, bool isHighlighted)
            {
                Target = target;
                PreviousTarget = previousTarget;
                IsHighlighted = isHighlighted;
            }

            public VisualElement Target { get; }

            public VisualElement PreviousTarget { get; }

            public bool IsHighlighted { get; }
        }

        private bool visible;
        private bool active;

        public NavigationHighlightRect()
        {
            name = "NavigationHighlight";
            AddToClassList(UssClassName);
            // Pointer events pass through, so the frame never blocks clicks on the element beneath
            // it.
            pickingMode = PickingMode.Ignore;
            style.position = Position.Absolute;
            schedule.Execute(UpdatePlacement).Every(0);
            // Target is still null here, so the frame starts hidden.
            Refresh(null);
        }

        public event Action<SelectionEvent> OnFocusChanged;

        public VisualElement Target { get; private set; }

        public bool Visible
        {
            get => visible;
            set
            {
                // An unchanged value returns early and raises no event. SetTarget, by contrast,
                // raises one even when the target is the same.
                if (visible == value)
                {
                    return;
                }
                visible = value;
                Refresh(Target);
            }
        }

        internal bool Active
        {
            get => active;
            set
            {
                if (active == value)
                {
                    return;
                }
                active = value;
                Refresh(Target);
            }
        }

        public bool IsHighlighted => Visible && Active && Target != null;

        internal void SetTarget(VisualElement target)
        {
            var previous = Target;
            Target = target;
            Refresh(previous);
        }

        private void Refresh(VisualElement previous)
        {
            style.display = IsHighlighted ? DisplayStyle.Flex : DisplayStyle.None;
            UpdatePlacement();
            OnFocusChanged?.Invoke(new SelectionEvent(Target, previous, IsHighlighted));
        }

        private void UpdatePlacement()
        {
            // Target is non-null whenever IsHighlighted holds. A target detached from its panel
            // leaves the frame where it was.
            if (!IsHighlighted || parent == null || Target.panel == null)
            {
                return;
            }
            var bounds = Target.worldBound;
            // The frame is absolutely positioned inside its parent, so the target's world position
            // is converted into the parent's local space.
            var position = parent.WorldToLocal(bounds.position);
            style.left = position.x;
            style.top = position.y;
            style.width = bounds.width;
            style.height = bounds.height;
        }

        /// <summary>
        /// The element the frame is drawn over: the target itself.
        /// </summary>
        public VisualElement VisualTarget => Target;
    }
}
