/*
 * A drag manipulator driven by pointer events on its target. A press starts the drag and stores
 * the pointer's panel position. Each move while dragging reports the target-local position and the
 * panel-space delta since the previous move, and either release or loss of pointer capture ends
 * the drag with one OnDragEnd call. Down, move and up events it handles stop propagating, so
 * parents do not react to the same gesture.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Utils
{
    /// <summary>
    /// Drags from a pointer press on the target until release: OnDrag gets the local position and
    /// the delta since the last move, OnDragEnd the local position where the drag stopped.
    /// </summary>
    public class CapturingPointerManipulator : PointerManipulator
    {
        public Action<Vector2, Vector2> OnDrag { get; set; }
        public Action<Vector2> OnDragEnd { get; set; }

        private bool dragging;
        /// <summary>
        /// Panel-space position of the last press or move; each delta is measured from it.
        /// </summary>
        private Vector2 lastPosition;

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerDownEvent>(OnPointerDown);
            target.RegisterCallback<PointerMoveEvent>(OnPointerMove);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
            target.RegisterCallback<PointerCaptureOutEvent>(OnCaptureOut);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerDownEvent>(OnPointerDown);
            target.UnregisterCallback<PointerMoveEvent>(OnPointerMove);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
            target.UnregisterCallback<PointerCaptureOutEvent>(OnCaptureOut);
        }

        private void OnPointerDown(PointerDownEvent e)
        {
            dragging = true;
            lastPosition = e.position;
            e.StopPropagation();
        }

        private void OnPointerMove(PointerMoveEvent e)
        {
            if (!dragging)
            {
                return;
            }
            Vector2 position = e.position;
            // The delta uses panel positions, so it is independent of the target's own transform;
            // moving from (100, 50) to (104, 47) passes (4, -3).
            OnDrag?.Invoke(e.localPosition, position - lastPosition);
            lastPosition = position;
            e.StopPropagation();
        }

        private void OnPointerUp(PointerUpEvent e)
        {
            if (!dragging)
            {
                return;
            }
            // Cleared before the callback, so a later capture-out or release does not report the
            // end a second time.
            dragging = false;
            OnDragEnd?.Invoke(e.localPosition);
            e.StopPropagation();
        }

        /// <summary>
        /// Losing capture gives no pointer position, so the last known panel position is converted
        /// into target-local coordinates for OnDragEnd.
        /// </summary>
        private void OnCaptureOut(PointerCaptureOutEvent e)
        {
            if (!dragging)
            {
                return;
            }
            dragging = false;
            OnDragEnd?.Invoke(target.WorldToLocal(lastPosition));
        }
    }
}
