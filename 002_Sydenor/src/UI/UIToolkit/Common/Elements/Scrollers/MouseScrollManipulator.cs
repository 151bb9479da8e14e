/*
 * Gives a UI Toolkit ScrollView click-and-drag scrolling and its own wheel handling, and passes
 * wheel input over a nested view to the nearest enclosing vertical view. A static map ties each
 * ScrollView to the one manipulator registered on it. Because of that map, registering again
 * replaces the earlier manipulator, and ProcessOffset can route an offset from outside. A drag
 * starts on mouse down and moves the view by each mouse-move delta. It ends on mouse up, or when a
 * point-move notification from InputController finds the left button released. The enclosing view
 * is looked up only at registration, so the ScrollView should already be in its hierarchy then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Scrollers
{
    /// <summary>
    /// ScrollView manipulator that adds mouse drag with a mouse-down pressed for the ScrollView and a ScrollView
    /// wheel handling that passes the vertical offset to a vertical parent ScrollView.
    /// </summary>
    public class MouseScrollManipulator : MouseManipulator
    {
        private UnityEngine.UIElements.ScrollView scrollView;
        private UnityEngine.UIElements.ScrollView higherScrollView;
        private readonly InputSystemUIInputModule inputModule = UnityEngine.Object.FindAnyObjectByType<InputSystemUIInputModule>();
        /// <summary>
        /// True between mouse down and release; it keeps PointMoved from being subscribed twice.
        /// </summary>
        private bool isManipulating;

        /// <summary>
        /// Shared by all instances; an entry is removed when its manipulator unregisters.
        /// </summary>
        private static readonly Dictionary<UnityEngine.UIElements.ScrollView, MouseScrollManipulator>
            ScrollViewMap = new();

        /// <summary>
        /// Multiplies wheel deltas, so a delta.y of 3 becomes a 45-unit scroll.
        /// </summary>
        private const float ScrollSpeedFactor = 15;

        protected override void RegisterCallbacksOnTarget()
        {
            scrollView = target as UnityEngine.UIElements.ScrollView;

            if (scrollView == null)
            {
                throw new ArgumentException("Manipulator " + GetType().Name +
                                            " registered on unsupported element of type " + target?.GetType().Name +
                                            ", needs ScrollView");
            }

            // The earlier manipulator's callbacks and map entry are removed before this one takes
            // its place.
            if (ScrollViewMap.TryGetValue(scrollView, out var prevManipulator))
            {
                prevManipulator.UnregisterCallbacksFromTarget();
            }

            LocateHigherScrollView();
            // A wheel scroll size of zero makes the view's built-in wheel step move nothing,
            // leaving OnWheel to do the wheel scrolling.
            scrollView.mouseWheelScrollSize = 0;

            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseMoveEvent>(OnMouseMove);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
            target.RegisterCallback<WheelEvent>(OnWheel);

            ScrollViewMap[scrollView] = this;
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
            target.UnregisterCallback<WheelEvent>(OnWheel);

            ScrollViewMap.Remove(scrollView);
        }

        /// <summary>
        /// Lets other code push an offset into a registered view; views without a manipulator are
        /// ignored.
        /// </summary>
        public static void ProcessOffset(UnityEngine.UIElements.ScrollView scrollView, Vector2 offset)
        {
            if (ScrollViewMap.TryGetValue(scrollView, out var manipulator))
            {
                manipulator.ApplyOffset(offset);
            }
        }

        /// <summary>
        /// Masks the offset to the view's scroll axis and subtracts it, so content follows the
        /// pointer. For example, in vertical mode a delta of (5, 10) becomes (0, 10), and
        /// scrollOffset.y drops by 10.
        /// </summary>
        private void ApplyOffset(Vector2 offset)
        {
            if (scrollView.mode == ScrollViewMode.Horizontal)
            {
                offset.y = 0;
            }
            else if (scrollView.mode == ScrollViewMode.Vertical)
            {
                offset.x = 0;
            }

            scrollView.scrollOffset -= offset;
        }

        private void OnMouseDown(MouseDownEvent e)
        {
            if (isManipulating)
            {
                return;
            }

            isManipulating = true;

            // Listening to global point moves ends the drag on the next move once the left button
            // is up, even when no MouseUpEvent reaches this target.
            InputController.Instance.PointMove += PointMoved;
        }

        private void OnMouseMove(MouseMoveEvent e)
        {
            if (!isManipulating)
            {
                return;
            }

            ApplyOffset(e.mouseDelta);
        }

        private void OnMouseUp(MouseUpEvent e)
        {
            ReleaseMouse();
        }

        private void PointMoved()
        {
            if (!Mouse.current.leftButton.isPressed)
            {
                ReleaseMouse();
            }
        }

        private void ReleaseMouse()
        {
            if (!isManipulating)
            {
                return;
            }

            isManipulating = false;

            InputController.Instance.PointMove -= PointMoved;
        }

        private void OnWheel(WheelEvent evt)
        {
            // These values are negated here and subtracted again in ApplyOffset, so the net scroll
            // follows the wheel. A delta.y of 2 gives a yOffset of -30, which raises
            // scrollOffset.y by 30.
            var xOffset = -evt.delta.x * ScrollSpeedFactor;
            var yOffset = -evt.delta.y * ScrollSpeedFactor;

            if (higherScrollView == null)
            {
                // ScrollView without ScrollView parents
                if (scrollView.mode == ScrollViewMode.VerticalAndHorizontal)
                {
                    ApplyOffset(new Vector2(xOffset, yOffset));
                }
                else if (scrollView.mode == ScrollViewMode.Horizontal)
                {
                    // A horizontal-only view also turns vertical wheel motion into horizontal
                    // motion by summing both axes.
                    ApplyOffset(new Vector2(xOffset + yOffset, 0));
                }
                else if (scrollView.mode == ScrollViewMode.Vertical)
                {
                    ApplyOffset(new Vector2(0, yOffset));
                }
            }
            else
            {
                // ScrollView that is inside another ScrollView
                // Since we disabled the default Unity mouse wheel handling in child ScrollViews, here
                // we pass the offset exclusively to the higher ScrollView in a Vertical mode.
                if (ScrollViewMap.TryGetValue(higherScrollView, out var higherManipulator) &&
                    higherScrollView.mode == ScrollViewMode.Vertical && scrollView.mode != ScrollViewMode.Vertical)
                {
                    // The vertical part goes to the enclosing view and only the horizontal part
                    // stays with this view.
                    higherManipulator.ApplyOffset(new Vector2(0, yOffset));
                    ApplyOffset(new Vector2(xOffset, 0));
                }
                else
                {
                    // The event is not stopped here, so it keeps bubbling to ancestor elements,
                    // for example when both views are vertical.
                    return;
                }
            }

            // Propagation stops only after this handler has moved a view, so enclosing views do
            // not scroll a second time.
            evt.StopPropagation();
        }

        /// <summary>
        /// Walks up from the direct parent and stops at the first ScrollView ancestor; the field
        /// stays null if there is none.
        /// </summary>
        private void LocateHigherScrollView()
        {
            var parent = scrollView.parent;

            while (parent != null)
            {
                if (parent is UnityEngine.UIElements.ScrollView higher)
                {
                    higherScrollView = higher;
                    break;
                }

                parent = parent.parent;
            }
        }
    }
}
